/*
 * Tests call the install engine directly with in-memory data, a random temp target folder and a
 * random registry subkey. The Kur helper wraps bytes in a MemoryStream and passes a declared size
 * and a SHA-256 hex digest separately, so a test can make either one disagree with the data. The
 * tests cover rejecting a copy that cannot be verified while keeping the installed exe, the
 * uninstall registry entry and the version read back from it, registry path normalization, numeric
 * version comparison and the uninstall script text.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace JalnoVel.Tests
{
    public sealed class KurulumMotoruTests : IDisposable
    {
        /// <summary>
        /// Random names keep parallel or repeated runs from touching each other's folders and keys.
        /// </summary>
        private readonly string hedef = Path.Combine(Path.GetTempPath(), "kurulum-" + Guid.NewGuid().ToString("N"));
        private readonly string anahtar = @"Software\KurulumTestleri\" + Guid.NewGuid().ToString("N");

        public KurulumMotoruTests()
        {
            Directory.CreateDirectory(this.hedef);
        }

        public void Dispose()
        {
            Directory.Delete(this.hedef, true);
            Registry.CurrentUser.DeleteSubKeyTree(this.anahtar, false);
        }

        private KurulumSecenekleri Secenekler()
        {
            return new KurulumSecenekleri { HedefKlasor = this.hedef, KisayolKlasoru = Path.Combine(this.hedef, "kisayollar"), KayitAnahtari = this.anahtar };
        }

        /// <summary>
        /// Lowercase hex, two digits per byte; for example, byte 0x0A becomes "0a".
        /// </summary>
        private static string Ozet(byte[] veri)
        {
            using (SHA256 sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(veri).Select(b => b.ToString("x2")));
        }

        private static KurulumSonucu Kur(KurulumSecenekleri secenekler, byte[] veri, long boyut, string ozet, string surum)
        {
            using (MemoryStream akis = new MemoryStream(veri))
                return KurulumMotoru.Kur(secenekler, akis, boyut, ozet, surum, null);
        }

        /// <summary>
        /// Two failure modes: the stream is one byte shorter than the declared size, or the digest
        /// belongs to different bytes.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Kur_DogrulanamayanKopya_HataVerirKuruluDosyayiBirakir(bool eksikAkis)
        {
            KurulumSecenekleri secenekler = Secenekler();
            File.WriteAllText(secenekler.ExeYolu, "kurulu");
            byte[] yeni = Encoding.ASCII.GetBytes("yeni program");

            KurulumHatasi hata = Assert.Throws<KurulumHatasi>(() => eksikAkis
                ? Kur(secenekler, yeni, yeni.Length + 1, Ozet(yeni), "2.0")
                : Kur(secenekler, yeni, yeni.Length, Ozet(Encoding.ASCII.GetBytes("baska")), "2.0"));

            // The error must report OncekiYerinde, and the old file content must survive
            // unchanged.
            Assert.True(hata.OncekiYerinde);
            Assert.Equal("kurulu", File.ReadAllText(secenekler.ExeYolu));
            // The target must hold only the original exe, with no partial or temporary files left
            // behind.
            Assert.Equal(new[] { secenekler.ExeYolu }, Directory.GetFiles(this.hedef));
        }

        [Fact]
        public void KaldirmaKaydi_YazilirVeSurumYalnizAyniKlasorIcinOkunur()
        {
            KurulumSecenekleri secenekler = Secenekler();
            // The key carries a full HKEY_CURRENT_USER prefix and a trailing backslash, yet it is
            // read back as a plain subkey, so the engine must strip both.
            secenekler.KayitAnahtari = @"HKEY_CURRENT_USER\" + this.anahtar + @"\";
            byte[] veri = Encoding.ASCII.GetBytes("program");
            Kur(secenekler, veri, veri.Length, Ozet(veri), "2.0.1");

            using (RegistryKey kayit = Registry.CurrentUser.OpenSubKey(this.anahtar))
            {
                // The uninstall command is the quoted path to Uninstall.cmd; the quiet variant
                // appends /Sessiz.
                string kaldirma = "\"" + Path.Combine(this.hedef, "Uninstall.cmd") + "\"";
                Assert.Equal(KurulumMotoru.UygulamaAdi, kayit.GetValue("DisplayName"));
                Assert.Equal("2.0.1", kayit.GetValue("DisplayVersion"));
                Assert.Equal(this.hedef, kayit.GetValue("InstallLocation"));
                Assert.Equal(secenekler.ExeYolu, kayit.GetValue("DisplayIcon"));
                Assert.Equal(kaldirma, kayit.GetValue("UninstallString"));
                Assert.Equal(kaldirma + " /Sessiz", kayit.GetValue("QuietUninstallString"));
            }
            Assert.Equal("2.0.1", KurulumMotoru.KuruluSurum(secenekler));

            // The same file again with no version keeps the recorded one.
            Assert.True(Kur(secenekler, veri, veri.Length, Ozet(veri), null).AyniSurum);
            Assert.Equal("2.0.1", KurulumMotoru.KuruluSurum(secenekler));

            // Pointing at another folder returns null, because the recorded version counts only
            // when InstallLocation matches the target.
            secenekler.HedefKlasor = Path.Combine(this.hedef, "baska");
            Assert.Null(KurulumMotoru.KuruluSurum(secenekler));
        }

        [Fact]
        public void KayitYolu_HkcuOnekiniVeTersBolguleriAtar()
        {
            KurulumSecenekleri secenekler = new KurulumSecenekleri();
            // Default options fall back to VarsayilanKayitAnahtari.
            Assert.Equal(KurulumMotoru.VarsayilanKayitAnahtari, KurulumMotoru.KayitYolu(secenekler));
            // The prefix match ignores case and accepts "hkcu:"; the trailing backslash is
            // dropped.
            secenekler.KayitAnahtari = @"hkcu:\Software\Test\";
            Assert.Equal(@"Software\Test", KurulumMotoru.KayitYolu(secenekler));
            // Only one prefix is stripped, so the "HKCU" that follows HKEY_CURRENT_USER stays in
            // the path.
            secenekler.KayitAnahtari = @"HKEY_CURRENT_USER\HKCU\Software\Test";
            Assert.Equal(@"HKCU\Software\Test", KurulumMotoru.KayitYolu(secenekler));
        }

        [Fact]
        public void SurumKarsilastir_SayisalSiralarOkunamayaniEsitSayar()
        {
            // Parts compare as numbers: 10 > 9 although "10" sorts before "9" as text, and 1.2 <
            // 1.10.
            Assert.True(KurulumMotoru.SurumKarsilastir("1.0.10", "1.0.9") > 0);
            Assert.True(KurulumMotoru.SurumKarsilastir("1.2", "1.10") < 0);
            // Unparsable or null versions compare equal (0) rather than throwing.
            Assert.Equal(0, KurulumMotoru.SurumKarsilastir("yeni", "1.0"));
            Assert.Equal(0, KurulumMotoru.SurumKarsilastir(null, "1.0"));
        }

        [Fact]
        public void KaldirmaBetigi_TestKurulumuKendiKisayollariniNormalKurulumEskiAdlariDaSiler()
        {
            // In test mode the script deletes shortcuts only in the given folder and writes no
            // registry deletion; % is doubled to %%, the batch escape, and the .lnk names carry a
            // suffix.
            KurulumSecenekleri test = new KurulumSecenekleri { HedefKlasor = this.hedef, KisayolKlasoru = @"C:\Test %50\", KayitDefteriniAtla = true };
            string betik = KurulumMotoru.KaldirmaBetigi(test);
            Assert.Contains("del \"C:\\Test %%50\\Nova Ticaret ERP (Masaustu).lnk\" >nul 2>nul\r\n", betik);
            Assert.Contains("del \"C:\\Test %%50\\Nova Ticaret ERP (Baslat).lnk\" >nul 2>nul\r\n", betik);
            Assert.DoesNotContain("%MASAUSTU%", betik);
            Assert.DoesNotContain("reg delete", betik);

            string normal = KurulumMotoru.KaldirmaBetigi(new KurulumSecenekleri { HedefKlasor = this.hedef });
            // A normal script deletes shortcuts for the current and every old name in both
            // %MASAUSTU% and %BASLAT%, and none of the test-mode suffixed names.
            foreach (string klasor in new[] { "%MASAUSTU%", "%BASLAT%" })
                foreach (string ad in new[] { KurulumMotoru.UygulamaAdi }.Concat(KurulumMotoru.EskiUygulamaAdlari))
                    Assert.Contains("del \"" + klasor + "\\" + ad + ".lnk\" >nul 2>nul\r\n", normal);
            Assert.Contains("reg delete \"HKCU\\" + KurulumMotoru.VarsayilanKayitAnahtari + "\" /f", normal);
            Assert.DoesNotContain("(Masaustu).lnk", normal);
        }
    }
}
