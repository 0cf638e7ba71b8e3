/*
 * Entry point of an installer. It parses slash- or dash-prefixed switches into install options,
 * then either runs a windowed wizard or installs silently and appends a text log. Switches go into
 * a case-insensitive dictionary that Main reads through Deger. The silent path passes the embedded
 * program stream, its expected SHA-256 and its version to KurulumMotoru.Kur and turns the outcome
 * into an exit code. Public static helpers open the embedded program stream, report its size and
 * read the agreement text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace JalnoVel
{
    internal static class Program
    {
        /// <summary>
        /// Manifest resource names looked up in the executing assembly; a name that does not match
        /// yields a null stream, which the helpers below turn into a zero length or empty text.
        /// </summary>
        public const string UygulamaKaynagi = "Kurulum.ImageOrganizer.exe";
        public const string SozlesmeKaynagi = "Kurulum.KullanimSozlesmesi.txt";
        public const string LogoKaynagi = "Kurulum.AppLogo.png";

        /// <summary>
        /// Windows Forms windows and message boxes need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Exit codes: 0 installed, 1 install failed or wizard closed without installing, 2
            // application running, 3 agreement not accepted in silent mode, 4 bad switch or target
            // folder.
            Dictionary<string, string> parametreler;
            string hata;
            if (!ParametreleriOku(args, out parametreler, out hata))
            {
                // In silent mode errors are reported only through the exit code, so no dialog
                // blocks an unattended run.
                if (!parametreler.ContainsKey("sessiz"))
                    MessageBox.Show(hata, "Tech Alışveriş ERP kurulumu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return 4;
            }

            KurulumSecenekleri secenekler = new KurulumSecenekleri();
            secenekler.HedefKlasor = Deger(parametreler, "hedefklasor");
            secenekler.KisayolKlasoru = Deger(parametreler, "kisayolklasoru");
            secenekler.KayitAnahtari = Deger(parametreler, "kayitanahtari");
            // This is a presence switch; any value given after = or : is ignored.
            secenekler.KayitDefteriniAtla = parametreler.ContainsKey("kayitdefteriniatla");
            // Boş hedef varsa varsayılan uygulanır; verilmişse tam yola çevrilir.
            if (string.IsNullOrWhiteSpace(secenekler.HedefKlasor))
                secenekler.HedefKlasor = KurulumSecenekleri.VarsayilanHedefKlasor;
            else
            {
                try
                {
                    // GetFullPath resolves a relative path against the current directory, so
                    // "Apps" run from C:\Temp becomes C:\Temp\Apps; a malformed path throws and
                    // ends with code 4.
                    secenekler.HedefKlasor = Path.GetFullPath(secenekler.HedefKlasor);
                }
                catch (Exception)
                {
                    if (!parametreler.ContainsKey("sessiz"))
                        MessageBox.Show("Geçersiz hedef klasör: " + secenekler.HedefKlasor, "Tech Alışveriş ERP kurulumu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return 4;
                }
            }

            if (parametreler.ContainsKey("sessiz"))
                return SessizKur(secenekler, parametreler.ContainsKey("sozlesmeyikabulet"), Deger(parametreler, "gunluk"));

            // Both calls have to happen before the first window is created, which is why they
            // follow the silent branch and precede the form.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (KurulumForm form = new KurulumForm(secenekler))
            {
                Application.Run(form);
                // Kuruldu is read after Run returns, that is after the form has closed; closing
                // without installing gives 1.
                return form.Kuruldu ? 0 : 1;
            }
        }

        /// <summary>
        /// The caller owns and disposes the stream, which is null when the resource is absent.
        /// </summary>
        public static Stream UygulamaAkisiAc()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(UygulamaKaynagi);
        }

        public static long UygulamaBoyutu()
        {
            // Opens a fresh stream only to read its Length, returning 0 when the resource is
            // missing.
            using (Stream akis = UygulamaAkisiAc())
                return akis == null ? 0 : akis.Length;
        }

        public static string SozlesmeMetni()
        {
            using (Stream akis = Assembly.GetExecutingAssembly().GetManifestResourceStream(SozlesmeKaynagi))
            {
                if (akis == null) return string.Empty;
                // detectEncodingFromByteOrderMarks lets a byte order mark override UTF-8; a
                // missing resource yields an empty agreement instead of an exception.
                using (StreamReader okuyucu = new StreamReader(akis, System.Text.Encoding.UTF8, true))
                    return okuyucu.ReadToEnd();
            }
        }

        // ------------------------------------------------------------------
        // Sessiz kurulum
        // ------------------------------------------------------------------
        private static int SessizKur(KurulumSecenekleri secenekler, bool kabul, string gunluk)
        {
            // Messages are gathered in order and written at the end, so every outcome, including
            // refusals, leaves log lines when a log path is given.
            List<string> satirlar = new List<string>();
            int kod;
            // Checks run in a fixed order: acceptance, then whether the application is running,
            // and only then the install, so nothing is touched unless both preconditions pass.
            if (!kabul)
            {
                satirlar.Add("Sessiz kurulum için /SozlesmeyiKabulEt parametresiyle kullanım sözleşmesini kabul etmeniz gerekir.");
                kod = 3;
            }
            else if (KurulumMotoru.UygulamaAcikMi(secenekler))
            {
                satirlar.Add("Tech Alışveriş ERP açık; kapatıp kurulumu yeniden çalıştırın.");
                kod = 2;
            }
            else
            {
                try
                {
                    KurulumSonucu sonuc;
                    // The stream stays open for the whole Kur call; a missing resource passes a
                    // null stream with length 0.
                    using (Stream akis = UygulamaAkisiAc())
                        sonuc = KurulumMotoru.Kur(secenekler, akis, akis == null ? 0 : akis.Length, KurulumBilgisi.UygulamaSha256, KurulumBilgisi.UygulamaSurumu, new SatirIlerlemesi(satirlar));
                    satirlar.Add("Kuruldu: " + sonuc.ExeYolu + (sonuc.AyniSurum ? " (aynı sürüm zaten kuruluydu)" : "") +
                        (sonuc.OncekiSaklandi ? " (önceki sürüm: " + secenekler.OncekiExeYolu + ")" : ""));
                    foreach (string uyari in sonuc.Uyarilar)
                        satirlar.Add("Uyarı: " + uyari);
                    kod = 0;
                }
                catch (KurulumHatasi hata)
                {
                    satirlar.Add("Kurulum tamamlanamadı: " + hata.Message);
                    kod = 1;
                }
                catch (Exception hata)
                {
                    // Unexpected exceptions log only the type name, not the message, and share
                    // exit code 1 with install errors.
                    satirlar.Add("Kurulum tamamlanamadı (" + hata.GetType().Name + "). Önceki kurulum (varsa) yerinde bırakıldı.");
                    kod = 1;
                }
            }

            if (!string.IsNullOrWhiteSpace(gunluk))
            {
                try
                {
                    // Lines are joined with CRLF and end with one, so repeated runs append whole
                    // lines to the same UTF-8 file.
                    File.AppendAllText(gunluk, string.Join("\r\n", satirlar.ToArray()) + "\r\n", new System.Text.UTF8Encoding(true));
                }
                catch (Exception)
                {
                    // Günlük yazılamazsa sonuç kodu yine döndürülür.
                }
            }
            return kod;
        }

        /// <summary>
        /// Each argument must start with / or -; all leading marks are stripped, and the name is
        /// split from the value at the first = or : after position 0. Example: /HedefKlasor:C:\Apps
        /// splits at the first colon, giving name HedefKlasor and value C:\Apps, with surrounding
        /// quotes trimmed from the value. A switch without a value stores null, and a repeated
        /// switch keeps its last value. The first unknown or unprefixed argument stops parsing with
        /// false.
        /// </summary>
        private static bool ParametreleriOku(string[] args, out Dictionary<string, string> parametreler, out string hata)
        {
            parametreler = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            hata = null;
            string[] desteklenen = { "sessiz", "sozlesmeyikabulet", "gunluk", "hedefklasor", "kisayolklasoru", "kayitanahtari", "kayitdefteriniatla" };
            foreach (string ham in args ?? new string[0])
            {
                string arg = (ham ?? string.Empty).Trim();
                if (arg.Length == 0) continue;
                if (!arg.StartsWith("/") && !arg.StartsWith("-"))
                {
                    hata = "Tanınmayan parametre: " + arg;
                    return false;
                }
                arg = arg.TrimStart('/', '-');
                string ad = arg;
                string deger = null;
                int ayri = arg.IndexOfAny(new[] { '=', ':' });
                if (ayri > 0)
                {
                    ad = arg.Substring(0, ayri);
                    deger = arg.Substring(ayri + 1).Trim().Trim('"');
                }
                if (Array.IndexOf(desteklenen, ad.ToLowerInvariant()) < 0)
                {
                    hata = "Tanınmayan parametre: /" + ad;
                    return false;
                }
                // Keys are stored lowercased so Main can look them up by its fixed lowercase
                // names.
                parametreler[ad.ToLowerInvariant()] = deger;
            }
            return true;
        }

        /// <summary>
        /// Returns null both for an absent switch and for one given without a value.
        /// </summary>
        private static string Deger(Dictionary<string, string> parametreler, string ad)
        {
            string deger;
            return parametreler.TryGetValue(ad, out deger) ? deger : null;
        }

        /// <summary>Kurulum aşamalarını yüzdeleriyle günlük satırlarına ekler.</summary>
        private sealed class SatirIlerlemesi : IProgress<KurulumIlerlemesi>
        {
            private readonly List<string> satirlar;
            public SatirIlerlemesi(List<string> satirlar) { this.satirlar = satirlar; }
            /// <summary>
            /// Null reports and file-copy progress messages are skipped so the log keeps one line
            /// per stage, formatted like [40%] text.
            /// </summary>
            public void Report(KurulumIlerlemesi value)
            {
                if (value == null || value.Metin.StartsWith("Program dosyası kopyalanıyor...", StringComparison.Ordinal)) return;
                satirlar.Add("[" + value.Yuzde + "%] " + value.Metin);
            }
        }
    }
}
