/*
 * Runs the built installer as a separate mono process, the way users start it, with command-line
 * switches and an isolated HOME. XDG variables are removed so default locations resolve under that
 * temporary HOME. Results are read from the exit code, the installed files and the log lines: 0
 * for success, 2 when the program is running in the target, 3 when the agreement was not accepted,
 * 4 for an invalid switch. TestKurulumu is the standard silent run into the temp folders that
 * skips the registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace JalnoVel.Tests
{
    /// <summary>Runs the built Kurulum.exe under mono as users do, each run with a HOME of its own.</summary>
    public sealed class SessizKurulumTests : IDisposable
    {
        /// <summary>
        /// Single root for the HOME, target, shortcut folder and log, so Dispose removes everything
        /// in one call.
        /// </summary>
        private readonly string kok = Path.Combine(Path.GetTempPath(), "kurulum-" + Guid.NewGuid().ToString("N"));
        private string Ev { get { return Path.Combine(this.kok, "ev"); } }
        private string Hedef { get { return Path.Combine(this.kok, "hedef"); } }
        private string Kisayollar { get { return Path.Combine(this.kok, "kisayollar"); } }
        private string Gunluk { get { return Path.Combine(this.kok, "gunluk.txt"); } }
        private string Exe { get { return Path.Combine(this.Hedef, KurulumMotoru.ExeAdi); } }

        public SessizKurulumTests()
        {
            Directory.CreateDirectory(this.Ev);
        }

        public void Dispose()
        {
            Directory.Delete(this.kok, true);
        }

        private int Calistir(params string[] args)
        {
            // Every argument is wrapped in quotes so paths stay one argument; the assembly holding
            // KurulumMotoru is the installer executable itself.
            ProcessStartInfo bilgi = new ProcessStartInfo("mono",
                "\"" + typeof(KurulumMotoru).Assembly.Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            bilgi.UseShellExecute = false;
            // A private HOME keeps default install paths and marker files out of the real user
            // profile.
            bilgi.EnvironmentVariables["HOME"] = this.Ev;
            // MONO_IOMAP=all makes Mono tolerate case differences and backslashes in paths.
            bilgi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Without these variables, default data and config locations fall back to folders
            // under HOME.
            bilgi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            bilgi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process surec = Process.Start(bilgi))
            {
                // A dialog would keep the process waiting.
                if (!surec.WaitForExit(60000))
                {
                    // Killed before throwing so a stuck run does not outlive the test.
                    surec.Kill();
                    throw new TimeoutException("Kurulum.exe did not exit: " + bilgi.Arguments);
                }
                return surec.ExitCode;
            }
        }

        private int TestKurulumu()
        {
            return Calistir("/Sessiz", "/SozlesmeyiKabulEt", "/Gunluk=" + this.Gunluk, "/HedefKlasor=" + this.Hedef,
                "/KisayolKlasoru=" + this.Kisayollar, "/KayitDefteriniAtla");
        }

        /// <summary>
        /// Reads the program embedded in the installer, to compare byte-for-byte with what was
        /// installed.
        /// </summary>
        private static byte[] GomuluProgram()
        {
            using (Stream akis = Program.UygulamaAkisiAc())
            using (MemoryStream bellek = new MemoryStream())
            {
                akis.CopyTo(bellek);
                return bellek.ToArray();
            }
        }

        [Fact]
        public void SessizKurulum_GomuluProgramiKurarGunlukVeKaldirmaBetigiYazar()
        {
            // A registry key is given here but KayitDefteriniAtla is not, so the registry step
            // runs and appears in the log.
            int kod = Calistir("/Sessiz", "/SozlesmeyiKabulEt", "/Gunluk=" + this.Gunluk, "/HedefKlasor=" + this.Hedef,
                "/KisayolKlasoru=" + this.Kisayollar, @"/KayitAnahtari=Software\KurulumTestleri\Sessiz");

            Assert.Equal(0, kod);
            Assert.Equal(GomuluProgram(), File.ReadAllBytes(this.Exe));
            Assert.True(File.Exists(Path.Combine(this.Hedef, "Uninstall.cmd")));
            string[] satirlar = File.ReadAllLines(this.Gunluk);
            Assert.Contains("[94%] Programlar ve Özellikler kaydı yazılıyor...", satirlar);
            Assert.Contains("Kuruldu: " + this.Exe, satirlar);
            // Windows Script Host is not there under Mono: the shortcut step ends as a warning.
            Assert.StartsWith("Uyarı: Kısayol oluşturulamadı", satirlar.Last());
        }

        [Fact]
        public void SozlesmeKabulEdilmeden_Kod3VeHicbirSeyKurulmaz()
        {
            // Without /SozlesmeyiKabulEt the run exits with 3, creates no target folder and names
            // the missing switch in the log.
            Assert.Equal(3, Calistir("/Sessiz", "/Gunluk=" + this.Gunluk, "/HedefKlasor=" + this.Hedef));
            Assert.False(Directory.Exists(this.Hedef));
            Assert.Contains("/SozlesmeyiKabulEt", File.ReadAllText(this.Gunluk));
        }

        [Fact]
        public void ProgramHedefteAcikken_Kod2VeDosyayaDokunulmaz()
        {
            // A managed program shows up as mono-sgen, so a native binary stands in for the running program.
            Directory.CreateDirectory(this.Hedef);
            // A copy of sleep, made executable and left running for 60 seconds, occupies the exe
            // path; the install must exit 2 and leave its bytes untouched.
            File.Copy("/bin/sleep", this.Exe);
            Process.Start("chmod", "+x \"" + this.Exe + "\"").WaitForExit();
            using (Process acik = Process.Start(this.Exe, "60"))
            {
                try
                {
                    Assert.Equal(2, TestKurulumu());
                    Assert.Equal(File.ReadAllBytes("/bin/sleep"), File.ReadAllBytes(this.Exe));
                }
                finally
                {
                    // Always stopped, even when an assertion fails, so the temp folder can be
                    // deleted.
                    acik.Kill();
                    acik.WaitForExit();
                }
            }
        }

        [Fact]
        public void GecersizParametre_SessizOncedenGeldiyseDiyalogsuzKod4()
        {
            // An unknown switch after /Sessiz gives 4 without a dialog; an argument lacking a
            // leading slash or dash is invalid too, while "-sessiz" counts as silent.
            Assert.Equal(4, Calistir("/Sessiz", "/Bilinmeyen=1", "/HedefKlasor=" + this.Hedef));
            Assert.Equal(4, Calistir("-sessiz", "SozlesmeyiKabulEt"));
            Assert.False(Directory.Exists(this.Hedef));
        }

        [Fact]
        public void ParametreBicimleri_BuyukKucukHarfSonDegerVeIlkAyirici()
        {
            // This folder name contains ':' and '=', so only the first separator may split a
            // switch from its value.
            string ikinci = Path.Combine(this.kok, "ikinci:klasor=x");
            // Switch names ignore case, take '/' or '-' and ':' or '='; the later /hedefklasor
            // overrides the earlier one.
            int kod = Calistir("-SESSIZ", "/sozlesmeyikabulet", "/Gunluk:" + this.Gunluk, "/HedefKlasor=" + this.Hedef,
                "/hedefklasor:" + ikinci, "/KisayolKlasoru=" + this.Kisayollar, "-KAYITDEFTERINIATLA");

            Assert.Equal(0, kod);
            Assert.True(File.Exists(Path.Combine(ikinci, KurulumMotoru.ExeAdi)));
            Assert.False(Directory.Exists(this.Hedef));
            // KayitDefteriniAtla removes the 94% registry step from the log.
            Assert.DoesNotContain("[94%] Programlar ve Özellikler kaydı yazılıyor...", File.ReadAllLines(this.Gunluk));
        }

        [Fact]
        public void IkinciKurulum_OncekiSurumuSaklarAyniSurumuTanir()
        {
            // A pre-existing exe must be kept beside the new one with the .onceki suffix, and the
            // log must name that backup.
            Directory.CreateDirectory(this.Hedef);
            File.WriteAllText(this.Exe, "eski surum");

            Assert.Equal(0, TestKurulumu());
            Assert.Equal("eski surum", File.ReadAllText(Path.Combine(this.Hedef, "ImageOrganizer.exe.onceki")));
            Assert.Contains("(önceki sürüm: " + Path.Combine(this.Hedef, "ImageOrganizer.exe.onceki") + ")", File.ReadAllText(this.Gunluk));

            File.Delete(this.Gunluk);
            // The second run finds identical bytes and logs that the same version was already
            // installed.
            Assert.Equal(0, TestKurulumu());
            Assert.Contains("Kuruldu: " + this.Exe + " (aynı sürüm zaten kuruluydu)", File.ReadAllLines(this.Gunluk));
            Assert.Equal(GomuluProgram(), File.ReadAllBytes(this.Exe));
        }

        [Fact]
        public void NormalKurulum_IsaretDosyasiniYazarAmaUzerineYazmaz()
        {
            // With no path switches, the install goes under HOME's .local/share, and a marker file
            // is written there.
            string isaret = Path.Combine(this.Ev, ".local", "share", "MitalixERP", "masaustu-kisayolu.txt");
            Assert.Equal(0, Calistir("/Sessiz", "/SozlesmeyiKabulEt"));
            Assert.True(File.Exists(Path.Combine(this.Ev, ".local", "share", "Programs", "MitalixERP", KurulumMotoru.ExeAdi)));
            // The BOM is trimmed because the marker file may start with one.
            Assert.StartsWith("Kurulum programı: ", File.ReadAllText(isaret).TrimStart('\uFEFF'));

            // Replacing the marker's content shows that a later install leaves an existing marker
            // as it is.
            File.WriteAllText(isaret, "ilk kurulum");
            Assert.Equal(0, Calistir("/Sessiz", "/SozlesmeyiKabulEt"));
            Assert.Equal("ilk kurulum", File.ReadAllText(isaret));
        }
    }
}
