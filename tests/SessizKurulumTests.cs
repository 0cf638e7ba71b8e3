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
            ProcessStartInfo bilgi = new ProcessStartInfo("mono",
                "\"" + typeof(KurulumMotoru).Assembly.Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            bilgi.UseShellExecute = false;
            bilgi.EnvironmentVariables["HOME"] = this.Ev;
            bilgi.EnvironmentVariables["MONO_IOMAP"] = "all";
            bilgi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            bilgi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process surec = Process.Start(bilgi))
            {
                // A dialog would keep the process waiting.
                if (!surec.WaitForExit(60000))
                {
                    surec.Kill();
                    throw new TimeoutException("Kurulum.exe did not exit: " + bilgi.Arguments);
                }
                return surec.ExitCode;
            }
        }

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
    }
}
