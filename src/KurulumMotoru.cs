/*
 * Installs the embedded executable into one target folder described by KurulumSecenekleri. Kur
 * copies it to a uniquely named temporary file while hashing it, reads it back from disk, and
 * swaps it into place only if both SHA-256 values equal the expected one; a different existing
 * executable is first moved to a fixed backup name. Once the executable is in place, the uninstall
 * script, shortcuts, a marker file and the per-user uninstall registry entry are written as
 * secondary steps whose failures become warnings. Progress is reported as text plus a percentage
 * from 5 to 100.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace JalnoVel
{
    /// <summary>
    /// Kurulum programının bütün çalışmaları: kopyalama (SHA256 doğrulamalı), kısayollar,
    /// Programlar ve Özellikler kaydı, eski adlı kısayolların taşınması.
    /// </summary>
    internal static class KurulumMotoru
    {
        /// <summary>
        /// File name of the installed executable; the backup, temporary files and the uninstall
        /// script's wildcard delete are all named after it.
        /// </summary>
        public const string ExeAdi = "ImageOrganizer.exe";
        public const string UygulamaAdi = "Nova Ticaret ERP";
        public const string Yayinci = "Nova Ticaret";
        public const string WebSitesi = "https://www.novaticaret.example/";
        /// <summary>
        /// Uninstall key, relative to HKEY_CURRENT_USER, used when the options name no key;
        /// KayitYolu chooses between this and the override.
        /// </summary>
        public const string VarsayilanKayitAnahtari = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\MitalixERP";

        /// <summary>Eski adlı kısayol adları.</summary>
        public static readonly string[] EskiUygulamaAdlari =
        {
            "torverex ERP",
            "Mitalix ERP",
        };

        /// <summary>
        /// One MiB, used both as the read buffer and as the FileStream buffer size.
        /// </summary>
        private const int KopyaTamponu = 1024 * 1024;

        /// <summary>
        /// Preconditions: non-null options, a source stream and a non-blank expected hash; each
        /// missing one is rejected before anything touches the disk. kaynakBoyutu may be 0, which
        /// turns off copy progress and the length check.
        /// </summary>
        public static KurulumSonucu Kur(
            KurulumSecenekleri secenekler,
            Stream kaynak,
            long kaynakBoyutu,
            string beklenenSha256,
            string surum,
            IProgress<KurulumIlerlemesi> ilerleme)
        {
            if (secenekler == null)
            {
                throw new ArgumentNullException("secenekler");
            }

            if (kaynak == null)
            {
                throw new KurulumHatasi(
                    "Kurulum programının içindeki uygulama dosyası okunamadı. Kurulum dosyasını yeniden indirin.");
            }

            if (string.IsNullOrWhiteSpace(beklenenSha256))
            {
                throw new KurulumHatasi(
                    "Kurulum programında doğrulama bilgisi yok. Kurulum dosyasını yeniden indirin.");
            }

            string hedef = secenekler.HedefKlasor;
            string exeYolu = secenekler.ExeYolu;
            string oncekiYol = secenekler.OncekiExeYolu;

            Bildir(ilerleme, "Kurulum klasörü hazırlanıyor...", 5);
            Directory.CreateDirectory(hedef);

            // The temporary file sits in the target folder itself, so the later File.Move into
            // place stays on one volume; the GUID keeps separate runs from using the same name.
            string gecici = Path.Combine(hedef, ExeAdi + ".yeni_" + Guid.NewGuid().ToString("N"));

            // 1) Program dosyasını önce yanına kopyala, SHA256'sını hesapla.
            string okunanOzet;
            try
            {
                // Any exception while copying deletes the partial file and is rethrown unchanged.
                okunanOzet = KopyalaVeOzetle(kaynak, kaynakBoyutu, gecici, ilerleme);
            }
            catch
            {
                GeciciyiSil(gecici);
                throw;
            }

            // 2) Diskten yeniden oku ve kurulum programında gömülü ozetle eşleştir.
            Bildir(ilerleme, "Kopya doğrulanıyor (SHA256)...", 62);
            // A second hash read back from disk catches stored data that differs from what was
            // hashed in memory; both hashes must match.
            string diskOzeti = DosyaOzeti(gecici);
            // The comparison ignores case and surrounding whitespace, so an expected hash given in
            // lowercase still matches the uppercase Hex output.
            if (!OzetEsit(okunanOzet, beklenenSha256) || !OzetEsit(diskOzeti, beklenenSha256))
            {
                GeciciyiSil(gecici);
                throw new KurulumHatasi(
                    "Program dosyası doğrulanamadı; kurulum yapılmadı. Kurulum dosyası eksik inmiş olabilir: " +
                    "yeniden indirip deneyin.");
            }

            // 3) Önceki sürüm varsa yedeğe al.
            Bildir(ilerleme, "Önceki sürüm saklanıyor...", 70);
            bool oncekiSaklandi = false;
            bool ayniSurum = false;

            if (File.Exists(exeYolu))
            {
                // Identical content is already installed: the new copy is discarded and the
                // executable is left alone, so no backup is made and gecici set to null skips step
                // 4.
                if (OzetEsit(DosyaOzeti(exeYolu), beklenenSha256))
                {
                    GeciciyiSil(gecici);
                    gecici = null;
                    ayniSurum = true; // zaten son sürüm; dosya tekrar yazılmaz
                }
                else
                {
                    // The current executable is renamed to a unique side name first rather than
                    // straight to the backup name, so that if replacing the old backup fails, it
                    // can still be put back.
                    string kenar = Path.Combine(hedef, ExeAdi + ".onceki_" + Guid.NewGuid().ToString("N"));
                    try
                    {
                        // This move fails if the file is locked. At that point only the temporary
                        // file has been created, and it is removed.
                        File.Move(exeYolu, kenar);
                    }
                    catch (Exception hata)
                    {
                        GeciciyiSil(gecici);
                        throw new KurulumHatasi(
                            "Kurulu program dosyası değiştirilemedi; Nova Ticaret ERP açık olabilir. " +
                            "Programı kapatıp kurulumu yeniden çalıştırın.",
                            hata);
                    }

                    try
                    {
                        // Only one backup is kept: an older one is deleted before the side file
                        // takes the fixed backup name.
                        if (File.Exists(oncekiYol))
                        {
                            File.Delete(oncekiYol);
                        }

                        File.Move(kenar, oncekiYol);
                        oncekiSaklandi = true;
                    }
                    catch (Exception hata)
                    {
                        GeciciyiSil(gecici);
                        // GeriKoy moves the side file back to the executable path; if that also
                        // fails, it throws its own error, and the one below is never reached.
                        GeriKoy(kenar, exeYolu, hata);
                        throw new KurulumHatasi(
                            "Önceki sürümün yedeği (" + Path.GetFileName(oncekiYol) +
                            ") değiştirilemedi; dosya başka bir program tarafından kullanılıyor olabilir. " +
                            "Birkaç dakika sonra yeniden deneyin.",
                            hata);
                    }
                }
            }

            // 4) Yeni dosyayı taşı. Bu adım düşerse önceki sürüm yeniden yerine konur.
            if (gecici != null)
            {
                // At 76% the verified copy replaces the executable; this only runs after any
                // different old file has been moved out.
                Bildir(ilerleme, "Program dosyası yerine konuyor...", 76);
                try
                {
                    File.Move(gecici, exeYolu);
                }
                catch (Exception hata)
                {
                    // The backup is restored only when this run made one and nothing is left at
                    // the executable path; the original exception is then rethrown as is.
                    if (oncekiSaklandi && !File.Exists(exeYolu))
                    {
                        GeriKoy(oncekiYol, exeYolu, hata);
                    }

                    GeciciyiSil(gecici);
                    throw;
                }
            }

            // From here on the executable is installed, and the result collects warnings from the
            // remaining steps.
            var sonuc = new KurulumSonucu
            {
                OncekiSaklandi = oncekiSaklandi,
                AyniSurum = ayniSurum,
                ExeYolu = exeYolu,
            };

            // 5) Kaldırma betiği.
            Bildir(ilerleme, "Kaldırma betiği yazılıyor...", 80);
            // Each secondary step runs through IkincilAdim, so a failure adds the given warning
            // and the next step still runs.
            IkincilAdim(sonuc, "Kaldırma betiği yazılamadı.", () => KaldirmaBetigiYaz(
                Path.Combine(hedef, "Uninstall.cmd"), secenekler));

            // 6) Kısayollar.
            Bildir(ilerleme, "Kısayollar oluşturuluyor...", 86);
            IkincilAdim(sonuc, "Kısayol oluşturulamadı; programı kurulum klasöründen açıp kısayolu elle oluşturabilirsiniz.",
                () => KisayollariOlustur(secenekler));

            // 7) Masaüstü işaret dosyası. Test kurulumunda bu dosyaya dokunulmaz.
            if (!secenekler.TestKurulumu)
            {
                // The marker goes into the real per-user data folder, so test installs leave it
                // untouched.
                IkincilAdim(sonuc, "Kısayol tercihi kaydedilemedi.", IsaretDosyasiYaz);
            }

            // 8) Programlar ve Özellikler kaydı.
            if (!secenekler.KayitDefteriniAtla)
            {
                // With KayitDefteriniAtla the registry entry is not written, and the uninstall
                // script also leaves out its reg delete line.
                Bildir(ilerleme, "Programlar ve Özellikler kaydı yazılıyor...", 94);
                IkincilAdim(sonuc, "Programlar ve Özellikler kaydı yazılamadı.",
                    () => KaldirmaKaydiYaz(secenekler, surum, ayniSurum));
            }

            Bildir(ilerleme, "Kurulum tamamlandı.", 100);
            return sonuc;
        }

        /// <summary>
        /// Moves kenar back to exeHedef and returns quietly on success. On failure it throws a
        /// KurulumHatasi that says where the old file now is, with OncekiYerinde = false and neden
        /// as the inner exception.
        /// </summary>
        private static void GeriKoy(string kenar, string exeHedef, Exception neden)
        {
            try
            {
                File.Move(kenar, exeHedef);
            }
            catch (Exception)
            {
                throw new KurulumHatasi(
                    "Kurulum tamamlanamadı ve önceki sürüm yerine geri konamadı. " +
                    "Önceki sürüm şu dosyada duruyor: " + kenar + ". Dosyanın adını " +
                    ExeAdi + " yapın ya da kurulumu yeniden çalıştırın.",
                    neden) {OncekiYerinde = false};
            }
        }

        /// <summary>
        /// Runs adim and turns any exception into the warning text uyari on the result; the
        /// exception itself is discarded.
        /// </summary>
        private static void IkincilAdim(KurulumSonucu sonuc, string uyari, Action adim)
        {
            try
            {
                adim();
            }
            catch (Exception)
            {
                sonuc.Uyarilar.Add(uyari);
            }
        }

        /// <summary>
        /// Aynı klasördeki uygulama açık mı? Sadece ana modüle bakılır.
        /// </summary>
        public static bool UygulamaAcikMi(KurulumSecenekleri secenekler)
        {
            // Both paths go through GetFullPath, so relative or differently written forms compare
            // equal; case is ignored.
            string hedefTam = TamYol(secenekler.ExeYolu);
            // Candidates are found by process name, which is the executable name without .exe;
            // only those whose main module is this folder's executable count.
            Process[] adaylar = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ExeAdi));
            bool acik = false;
            foreach (Process aday in adaylar)
            {
                try
                {
                    // Reading MainModule can throw for processes that cannot be inspected; such
                    // processes are skipped and count as not running.
                    string yol = aday.MainModule == null ? null : aday.MainModule.FileName;
                    if (!string.IsNullOrEmpty(yol) &&
                        string.Equals(TamYol(yol), hedefTam, StringComparison.OrdinalIgnoreCase))
                    {
                        acik = true;
                    }
                }
                catch (Exception)
                {
                    // Başka kullanıcının veya 64 bit sürecin içine bakılamıyor.
                }
                finally
                {
                    // The loop visits every candidate instead of stopping at the first match, so
                    // each Process object is disposed.
                    aday.Dispose();
                }
            }

            return acik;
        }

        /// <summary>
        /// Aynı klasörde kayıtlı kurulu sürüm. Bulunamazsa veya klasöre ait değilse null.
        /// </summary>
        public static string KuruluSurum(KurulumSecenekleri secenekler)
        {
            // Returns null for a missing key, a blank InstallLocation or DisplayVersion, an entry
            // that belongs to another folder, or any registry error.
            try
            {
                using (RegistryKey anahtar = Registry.CurrentUser.OpenSubKey(KayitYolu(secenekler)))
                {
                    if (anahtar == null)
                    {
                        return null;
                    }

                    string klasor = anahtar.GetValue("InstallLocation") as string;
                    string surum = anahtar.GetValue("DisplayVersion") as string;
                    if (string.IsNullOrWhiteSpace(klasor) || string.IsNullOrWhiteSpace(surum))
                    {
                        return null;
                    }

                    // Folders are compared after full-path normalisation and removal of trailing
                    // backslashes, ignoring case, so "C:\Apps\X\" and "c:\apps\x" match.
                    if (!string.Equals(
                            TamYol(klasor).TrimEnd('\\'),
                            TamYol(secenekler.HedefKlasor).TrimEnd('\\'),
                            StringComparison.OrdinalIgnoreCase))
                    {
                        return null;
                    }

                    return surum.Trim();
                }
            }
            catch (Exception)
            {
                // Kaydı okunamazsa kurulum dosyanın kendi sürümüyle sürer.
                return null;
            }
        }

        /// <summary>İki sürümü karşılaştırır; biri okunamazsa 0.</summary>
        public static int SurumKarsilastir(string a, string b)
        {
            Version sa;
            Version sb;
            // Uses System.Version parsing, so parts compare as numbers: "2.10" is newer than
            // "2.9". A single number such as "3", null, empty or text with letters fails to parse
            // and gives 0, i.e. treated as equal.
            if (!Version.TryParse(a ?? string.Empty, out sa) || !Version.TryParse(b ?? string.Empty, out sb))
            {
                return 0;
            }

            return sa.CompareTo(sb);
        }

        /// <summary>
        /// Accepts the key with or without a hive prefix (HKCU:\, HKEY_CURRENT_USER\ or HKCU\),
        /// removes only the first matching prefix and any outer backslashes, and returns a path
        /// relative to HKEY_CURRENT_USER. Example: "HKCU:\Software\Foo\" becomes "Software\Foo";
        /// blank input gives the default key.
        /// </summary>
        public static string KayitYolu(KurulumSecenekleri secenekler)
        {
            string anahtar = secenekler.KayitAnahtari;
            if (string.IsNullOrWhiteSpace(anahtar))
            {
                return VarsayilanKayitAnahtari;
            }

            string[] on = { @"HKCU:\", @"HKEY_CURRENT_USER\", @"HKCU\" };
            foreach (string o in on)
            {
                if (anahtar.StartsWith(o, StringComparison.OrdinalIgnoreCase))
                {
                    anahtar = anahtar.Substring(o.Length);
                    break;
                }
            }

            return anahtar.Trim('\\');
        }

        /// <summary>Normal kurulumda masaüstü ve Başlat Menüsü kısayolu, test kurulumunda kısayol klasörü.</summary>
        public static string[] KisayolYollari(KurulumSecenekleri secenekler)
        {
            // An empty list means no shortcuts; KisayollariOlustur then returns without creating
            // the shell object.
            var liste = new List<string>();
            // Test installs put both shortcuts in one folder, so each file name carries a suffix
            // to keep them apart.
            if (secenekler.TestKurulumu)
            {
                if (secenekler.Masaustu)
                {
                    liste.Add(Path.Combine(secenekler.KisayolKlasoru, "Nova Ticaret ERP (Masaustu).lnk"));
                }

                if (secenekler.BaslatMenusu)
                {
                    liste.Add(Path.Combine(secenekler.KisayolKlasoru, "Nova Ticaret ERP (Baslat).lnk"));
                }

                return liste.ToArray();
            }

            // Normal installs use the current user's Desktop folder and the Programs folder under
            // the Start Menu, named after the application.
            if (secenekler.Masaustu)
            {
                liste.Add(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    UygulamaAdi + ".lnk"));
            }

            if (secenekler.BaslatMenusu)
            {
                liste.Add(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
                    "Programs",
                    UygulamaAdi + ".lnk"));
            }

            return liste.ToArray();
        }

        /// <summary>
        /// Streams the source into a new file, hashing the same bytes it writes, and returns the
        /// SHA-256 as uppercase hex.
        /// </summary>
        private static string KopyalaVeOzetle(
            Stream kaynak, long boyut, string hedef, IProgress<KurulumIlerlemesi> ilerleme)
        {
            // CreateNew fails instead of overwriting if the path already exists.
            using (SHA256 sha = SHA256.Create())
            using (var cikis = new FileStream(
                hedef, FileMode.CreateNew, FileAccess.Write, FileShare.None, KopyaTamponu, FileOptions.SequentialScan))
            {
                byte[] tampon = new byte[KopyaTamponu];
                long kopyalanan = 0;
                int sonYuzde = -1;
                int okunan;
                while ((okunan = kaynak.Read(tampon, 0, tampon.Length)) > 0)
                {
                    // The hash receives exactly the slice just read, the same bytes written next,
                    // so the digest describes the written file.
                    sha.TransformBlock(tampon, 0, okunan, null, 0);
                    cikis.Write(tampon, 0, okunan);
                    kopyalanan += okunan;

                    if (boyut > 0)
                    {
                        // 10-60 arası: kopyalama %50'lik dilim kaplıyor.
                        int yuzde = 10 + (int) (kopyalanan * 50 / boyut);
                        // Example: 7 MiB copied of 20 MiB gives 10 + 350 / 20 = 27 by integer
                        // division. A report goes out only when this value changes, so there are
                        // at most 51 copy reports.
                        if (yuzde != sonYuzde)
                        {
                            sonYuzde = yuzde;
                            Bildir(ilerleme,
                                string.Format(
                                    CultureInfo.GetCultureInfo("tr-TR"), "Program dosyası kopyalanıyor... {0:N1} / {1:N1} MB",
                                    kopyalanan / (1024.0 * 1024.0),
                                    boyut / (1024.0 * 1024.0)),
                                Math.Min(60, yuzde));
                        }
                    }
                }

                // Finishing with an empty final block completes the hash, after which sha.Hash can
                // be read.
                sha.TransformFinalBlock(new byte[0], 0, 0);
                // Flush(true) pushes the data through to disk, so the re-read by DosyaOzeti in Kur
                // sees what was actually stored.
                cikis.Flush(true);

                // A read count that differs from the announced size is rejected. With size 0 this
                // check is skipped, and only the hash comparison in Kur guards the content.
                if (boyut > 0 && kopyalanan != boyut)
                {
                    throw new KurulumHatasi(
                        "Program dosyası eksik okundu; kurulum yapılmadı. Kurulum dosyasını yeniden indirin.");
                }

                return Hex(sha.Hash);
            }
        }

        /// <summary>
        /// Hashes a whole file from the start; used for the temporary copy and for an existing
        /// installed executable. Read sharing lets other readers keep the file open.
        /// </summary>
        public static string DosyaOzeti(string yol)
        {
            using (SHA256 sha = SHA256.Create())
            using (var giris = new FileStream(
                yol, FileMode.Open, FileAccess.Read, FileShare.Read, KopyaTamponu, FileOptions.SequentialScan))
            {
                return Hex(sha.ComputeHash(giris));
            }
        }

        private static string Hex(byte[] bayt)
        {
            var dizi = new StringBuilder(bayt.Length * 2);
            foreach (byte b in bayt)
            {
                // Two uppercase hex digits per byte, so a 32-byte SHA-256 becomes 64 characters.
                dizi.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }

            return dizi.ToString();
        }

        /// <summary>
        /// False when a is null or empty, so a missing computed hash never counts as a match; b may
        /// be null.
        /// </summary>
        private static bool OzetEsit(string a, string b)
        {
            return !string.IsNullOrEmpty(a) &&
                   string.Equals(a.Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Best-effort delete: null or missing paths are ignored and errors are swallowed, so
        /// cleanup never adds an exception of its own.
        /// </summary>
        private static void GeciciyiSil(string yol)
        {
            try
            {
                if (!string.IsNullOrEmpty(yol) && File.Exists(yol))
                {
                    File.Delete(yol);
                }
            }
            catch (Exception)
            {
            }
        }

        // ------------------------------------------------------------ kaldırma betiği

        private static void KaldirmaBetigiYaz(string yol, KurulumSecenekleri secenekler)
        {
            // Written as UTF-8 without a byte-order mark, so the first bytes cmd reads are "@echo
            // off"; the script itself switches to code page 65001 to print its Turkish text.
            File.WriteAllText(yol, KaldirmaBetigi(secenekler), new UTF8Encoding(false));
        }

        /// <summary>
        /// Kaldırma betiği. Sonda kendini siler ve boş klasörü kaldırır.
        /// </summary>
        internal static string KaldirmaBetigi(KurulumSecenekleri secenekler)
        {
            // Builds the uninstall batch text. It may ask for confirmation (skipped with /Sessiz),
            // deletes the executable and stops with exit code 2 if the file is still there, then
            // removes shortcuts, leftover executable-named files and the registry key, and finally
            // deletes itself and the folder if that is empty.
            var satirlar = new List<string>();
            satirlar.Add("@echo off");
            satirlar.Add("setlocal");
            satirlar.Add("chcp 65001 >nul");
            satirlar.Add("rem Nova Ticaret ERP kaldirma betigi (surum 2). Ayarlar, lisans ve loglar (%LOCALAPPDATA%\\MitalixERP) silinmez.");
            // %~dp0 is the script's own folder with a trailing backslash, so KLASOR followed by a
            // file name is a full path.
            satirlar.Add("set \"KLASOR=%~dp0\"");
            satirlar.Add("set \"SESSIZ=\"");
            // /Sessiz is the argument that QuietUninstallString passes; it skips the prompt and
            // both pauses.
            satirlar.Add("if /I \"%~1\"==\"/Sessiz\" set \"SESSIZ=1\"");
            satirlar.Add("if defined SESSIZ goto kaldir");
            satirlar.Add("echo.");
            satirlar.Add("echo Nova Ticaret ERP bu bilgisayardan kaldırılacak. Ayarlar, lisans ve loglar silinmez.");
            satirlar.Add("set \"CEVAP=\"");
            // Only E, in either case, continues; any other answer exits with code 1.
            satirlar.Add("set /p \"CEVAP=Devam edilsin mi? (E/H): \"");
            satirlar.Add("if /I \"%CEVAP%\"==\"E\" goto kaldir");
            satirlar.Add("echo Kaldırma iptal edildi.");
            satirlar.Add("pause");
            satirlar.Add("exit /b 1");
            satirlar.Add(":kaldir");
            // Moving to the parent folder leaves the install folder free to be removed at the end.
            satirlar.Add("cd /d \"%KLASOR%..\"");
            satirlar.Add("del /F /Q \"%KLASOR%" + ExeAdi + "\" >nul 2>nul");
            // A file that survives the forced delete is treated as in use; the script stops with
            // code 2 before removing anything else.
            satirlar.Add("if not exist \"%KLASOR%" + ExeAdi + "\" goto devam");
            satirlar.Add("echo.");
            satirlar.Add("echo Nova Ticaret ERP açık. Süren işlem varsa bitmesini bekleyin, programı kapatıp kaldırmayı yeniden çalıştırın.");
            satirlar.Add("echo Hiçbir şey değiştirilmedi.");
            satirlar.Add("if not defined SESSIZ pause");
            satirlar.Add("exit /b 2");
            satirlar.Add(":devam");

            if (secenekler.TestKurulumu)
            {
                // Percent signs are doubled so cmd takes them literally, and a trailing backslash
                // is dropped before the file names are added.
                string test = secenekler.KisayolKlasoru.TrimEnd('\\').Replace("%", "%%");
                satirlar.Add("del \"" + test + "\\Nova Ticaret ERP (Masaustu).lnk\" >nul 2>nul");
                satirlar.Add("del \"" + test + "\\Nova Ticaret ERP (Baslat).lnk\" >nul 2>nul");
            }
            else
            {
                // Masaüstü ve Başlat Menüsü'nün gerçek yerleri kayıt defterinden okunur.
                satirlar.Add("set \"MASAUSTU=%USERPROFILE%\\Desktop\"");
                // Default locations, used when the registry lookups below return nothing.
                satirlar.Add("set \"BASLAT=%APPDATA%\\Microsoft\\Windows\\Start Menu\\Programs\"");
                satirlar.Add("set \"KABUK=HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\User Shell Folders\"");
                // reg query prints name, type and value. tokens=2,* puts the type in %%A and the
                // rest of the line, spaces included, in %%B, and "call set" expands variables such
                // as %USERPROFILE% stored inside REG_EXPAND_SZ values.
                satirlar.Add("for /f \"tokens=2,*\" %%A in ('reg query \"%KABUK%\" /v Desktop 2^>nul ^| findstr /I \"REG_\"') do call set \"MASAUSTU=%%B\"");
                satirlar.Add("for /f \"tokens=2,*\" %%A in ('reg query \"%KABUK%\" /v Programs 2^>nul ^| findstr /I \"REG_\"') do call set \"BASLAT=%%B\"");
                satirlar.Add("del \"%MASAUSTU%\\Nova Ticaret ERP.lnk\" >nul 2>nul");
                // The old-name lines pick EskiUygulamaAdlari entries by index, covering exactly
                // its first two names.
                satirlar.Add("del \"%MASAUSTU%\\" + EskiUygulamaAdlari[0] + ".lnk\" >nul 2>nul");
                satirlar.Add("del \"%MASAUSTU%\\" + EskiUygulamaAdlari[1] + ".lnk\" >nul 2>nul");
                satirlar.Add("del \"%BASLAT%\\Nova Ticaret ERP.lnk\" >nul 2>nul");
                satirlar.Add("del \"%BASLAT%\\" + EskiUygulamaAdlari[0] + ".lnk\" >nul 2>nul");
                satirlar.Add("del \"%BASLAT%\\" + EskiUygulamaAdlari[1] + ".lnk\" >nul 2>nul");
            }

            // The wildcard removes the backup (.onceki) and any leftover .yeni_ or .onceki_ files
            // named after the executable.
            satirlar.Add("del /F /Q \"%KLASOR%" + ExeAdi + ".*\" >nul 2>nul");

            if (!secenekler.KayitDefteriniAtla)
            {
                // Same key path that KaldirmaKaydiYaz writes, under HKCU.
                satirlar.Add("reg delete \"HKCU\\" + KayitYolu(secenekler) + "\" /f >nul 2>nul");
            }

            satirlar.Add("echo.");
            satirlar.Add("echo " + UygulamaAdi + " kaldırıldı.");
            satirlar.Add("if not defined SESSIZ pause");
            // The bare (goto) ends the running batch context while the rest of the line still
            // runs. This lets the script delete its own file and then try rmdir, which only
            // succeeds on an empty folder.
            satirlar.Add("(goto) 2>nul & del /F /Q \"%~f0\" & rmdir \"%~dp0.\" 2>nul & cmd /c exit 0");

            // Lines are joined with CRLF, and the text ends with one.
            return string.Join("\r\n", satirlar.ToArray()) + "\r\n";
        }

        // ------------------------------------------------------------ kısayollar

        private static void KisayollariOlustur(KurulumSecenekleri secenekler)
        {
            string[] kisayollar = KisayolYollari(secenekler);
            if (kisayollar.Length == 0)
            {
                return;
            }

            // Shortcuts are made through the WScript.Shell COM object by late binding. When it is
            // not available, this step throws and IkincilAdim records a warning.
            Type wshTipi = Type.GetTypeFromProgID("WScript.Shell");
            if (wshTipi == null)
            {
                throw new KurulumHatasi(
                    "Kısayol oluşturulamadı (Windows Script Host kullanılamıyor). Program kuruldu; kısayolu elle oluşturabilirsiniz.");
            }

            dynamic kabuk = Activator.CreateInstance(wshTipi);
            try
            {
                foreach (string yol in kisayollar)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(yol));

                    // Aynı klasörde eski adla duran ve bu programı gösteren kısayolun adı değiştirilir.
                    foreach (string eskiAd in EskiUygulamaAdlari)
                    {
                        // The old path replaces the current application name inside the file name
                        // with an old one, so it works for both normal and test-mode names.
                        string eski = Path.Combine(Path.GetDirectoryName(yol), Path.GetFileName(yol).Replace(UygulamaAdi, eskiAd));
                        // Skipped when the old shortcut is absent or a shortcut with the new name
                        // already exists.
                        if (!File.Exists(eski) || File.Exists(yol))
                        {
                            continue;
                        }

                        string hedef;
                        try
                        {
                            // A shortcut that cannot be read gets an empty target and is left
                            // where it is.
                            hedef = kabuk.CreateShortcut(eski).TargetPath;
                        }
                        catch (Exception)
                        {
                            hedef = string.Empty;
                        }

                        // Only an old shortcut pointing at this installation's executable is moved
                        // to the new name; others are left untouched.
                        if (string.Equals(hedef, secenekler.ExeYolu, StringComparison.OrdinalIgnoreCase))
                        {
                            File.Move(eski, yol);
                        }
                    }

                    // Kısayol önce ayrı bir adla hazırlanır, sonra asıl adın üzerine kopyalanır.
                    string hazirlik = Path.Combine(
                        Path.GetDirectoryName(yol),
                        "kisayol_" + Guid.NewGuid().ToString("N") + ".lnk");

                    // Copying an existing shortcut to the staging name first means CreateShortcut
                    // below opens it with its current settings, and only the four properties set
                    // after it change.
                    if (File.Exists(yol))
                    {
                        File.Copy(yol, hazirlik, false);
                    }

                    dynamic kisayol = kabuk.CreateShortcut(hazirlik);
                    kisayol.TargetPath = secenekler.ExeYolu;
                    kisayol.WorkingDirectory = secenekler.HedefKlasor;
                    kisayol.IconLocation = secenekler.ExeYolu;
                    kisayol.Description = UygulamaAdi;
                    kisayol.Save();

                    // The staged file is copied over the final name and then deleted.
                    File.Copy(hazirlik, yol, true);
                    File.Delete(hazirlik);
                }
            }
            finally
            {
                // The COM object is released even when a step above throws.
                Marshal.FinalReleaseComObject(kabuk);
            }
        }

        /// <summary>
        /// Writes a one-line marker with the local time into the per-user data folder, once only:
        /// an existing file is never rewritten. The text is UTF-8 with a byte-order mark.
        /// </summary>
        private static void IsaretDosyasiYaz()
        {
            string klasor = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "MitalixERP");
            string isaret = Path.Combine(klasor, "masaustu-kisayolu.txt");

            if (File.Exists(isaret))
            {
                return;
            }

            Directory.CreateDirectory(klasor);
            File.WriteAllText(
                isaret,
                "Kurulum programı: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n",
                new UTF8Encoding(true));
        }

        // ------------------------------------------------------------ kayıt defteri

        private static void KaldirmaKaydiYaz(KurulumSecenekleri secenekler, string surum, bool ayniSurum)
        {
            string yol = KayitYolu(secenekler);
            // The installed version is read before CreateSubKey writes to the key, so the previous
            // DisplayVersion is still there as a fallback.
            string kuruluSurum = KuruluSurum(secenekler);
            using (RegistryKey anahtar = Registry.CurrentUser.CreateSubKey(yol))
            {
                if (anahtar == null)
                {
                    throw new KurulumHatasi("Programlar ve Özellikler kaydı yazılamadı.");
                }

                anahtar.SetValue("DisplayName", UygulamaAdi, RegistryValueKind.String);
                // DisplayVersion rule: a given surum is written. Without one, an identical
                // reinstall keeps the existing value unless it is "1.0.0"; in every other case the
                // value is removed.
                if (!string.IsNullOrWhiteSpace(surum))
                {
                    anahtar.SetValue("DisplayVersion", surum, RegistryValueKind.String);
                }
                else if (ayniSurum && !string.IsNullOrWhiteSpace(kuruluSurum) && kuruluSurum != "1.0.0")
                {
                    // Aynı dosya kurulu; kayıttaki numara korunur.
                    anahtar.SetValue("DisplayVersion", kuruluSurum, RegistryValueKind.String);
                }
                else
                {
                    // Sürüm bilinmiyorsa önceki kurulumun numarası kalmaz.
                    anahtar.DeleteValue("DisplayVersion", false);
                }
                anahtar.SetValue("Publisher", Yayinci, RegistryValueKind.String);
                // InstallLocation is the value KuruluSurum later compares with the target folder.
                anahtar.SetValue("InstallLocation", secenekler.HedefKlasor, RegistryValueKind.String);
                anahtar.SetValue("DisplayIcon", secenekler.ExeYolu, RegistryValueKind.String);

                string kaldirma = "\"" + Path.Combine(secenekler.HedefKlasor, "Uninstall.cmd") + "\"";
                anahtar.SetValue("UninstallString", kaldirma, RegistryValueKind.String);
                // The quiet variant adds /Sessiz, which makes the script skip its prompt and
                // pauses.
                anahtar.SetValue("QuietUninstallString", kaldirma + " /Sessiz", RegistryValueKind.String);
                anahtar.SetValue("URLInfoAbout", WebSitesi, RegistryValueKind.String);
                anahtar.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture), RegistryValueKind.String);

                try
                {
                    // Size in KiB by integer division, e.g. 5,242,880 bytes gives 5120, capped at
                    // int.MaxValue for the DWORD.
                    long kilobayt = new FileInfo(secenekler.ExeYolu).Length / 1024;
                    anahtar.SetValue("EstimatedSize", (int) Math.Min(int.MaxValue, kilobayt), RegistryValueKind.DWord);
                }
                catch (IOException)
                {
                    // Dosya henüz kopyalanmadıysa boyut yazılmaz.
                }

                anahtar.SetValue("NoModify", 1, RegistryValueKind.DWord);
                anahtar.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
        }

        // ------------------------------------------------------------ yardımcı

        private static string TamYol(string yol)
        {
            // Returns the absolute path, or the input itself (empty for null) when it cannot be
            // normalised.
            try
            {
                return Path.GetFullPath(yol);
            }
            catch (Exception)
            {
                return yol ?? string.Empty;
            }
        }

        private static void Bildir(IProgress<KurulumIlerlemesi> ilerleme, string metin, int yuzde)
        {
            if (ilerleme != null)
            {
                // A null progress sink is ignored, and percentages are clamped to 0–100.
                ilerleme.Report(new KurulumIlerlemesi(metin, Math.Max(0, Math.Min(100, yuzde))));
            }
        }
    }
}
