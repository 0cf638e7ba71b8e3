/*
 * Tests build a fresh wizard form against throwaway options: a random temp folder root and a
 * random registry subkey, so tests never share state and Dispose can remove both. The first test
 * walks the steps with button clicks, checks that the checkbox gates Next on the agreement step,
 * and then polls until the install reaches the final step. The second seeds an existing install in
 * the folder and registry, then reads the welcome text for an equal and a newer version. Controls
 * are found by a recursive search of the control tree, and DoEvents pumps messages because no
 * Application.Run loop is active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace JalnoVel.Tests
{
    /// <summary>Drives the wizard as Program.Main creates it; needs an X display (xvfb-run).</summary>
    public sealed class KurulumFormTests : IDisposable
    {
        /// <summary>
        /// Built per test, because xUnit creates a new class instance for every test, so each test
        /// gets its own folders and key.
        /// </summary>
        private readonly KurulumSecenekleri secenekler;

        public KurulumFormTests()
        {
            // Target and shortcut folders share one random root, so Dispose can remove everything
            // by deleting that single tree.
            string kok = Path.Combine(Path.GetTempPath(), "kurulum-" + Guid.NewGuid().ToString("N"));
            this.secenekler = new KurulumSecenekleri
            {
                HedefKlasor = Path.Combine(kok, "hedef"),
                KisayolKlasoru = Path.Combine(kok, "kisayollar"),
                KayitAnahtari = @"Software\KurulumTestleri\" + Guid.NewGuid().ToString("N"),
            };
        }

        public void Dispose()
        {
            // Deletes the parent of HedefKlasor, which is the shared root, recursively.
            Directory.Delete(Path.GetDirectoryName(this.secenekler.HedefKlasor), true);
            // Passing false means no exception is thrown when the key was never created.
            Registry.CurrentUser.DeleteSubKeyTree(this.secenekler.KayitAnahtari, false);
        }

        /// <summary>
        /// Yields every descendant depth-first, each parent before its children, so nested panels
        /// are searched too.
        /// </summary>
        private static IEnumerable<Control> Denetimler(Control ust)
        {
            return ust.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Denetimler(c)));
        }

        /// <summary>
        /// Polls the condition and pumps queued UI events between checks, failing the test after 30
        /// seconds instead of hanging.
        /// </summary>
        private static void Bekle(Func<bool> kosul)
        {
            Stopwatch sure = Stopwatch.StartNew();
            while (!kosul())
            {
                Assert.True(sure.Elapsed < TimeSpan.FromSeconds(30), "the wizard did not get there in time");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void Sihirbaz_SozlesmeKabulEdilinceKurarVeBittiAdiminaVarir()
        {
            using (KurulumForm form = new KurulumForm(this.secenekler))
            {
                form.Show();
                Application.DoEvents();
                // The dash check requires the size line to be filled in rather than left starting
                // with a dash.
                Assert.Contains(Denetimler(form), c => c.Text.EndsWith(" MB  ·  Yönetici izni gerekmez") && !c.Text.StartsWith("—"));

                form.IleriDugmesi.PerformClick();
                Assert.Equal(1, form.GecerliAdim);
                // RichTextBox stores line breaks as "\n", so the expected text is normalized
                // before comparing.
                Assert.Equal(Program.SozlesmeMetni().Replace("\r\n", "\n"), form.SozlesmeIcerigi);
                Assert.False(form.IleriDugmesi.Enabled);
                RichTextBox sozlesme = Denetimler(form).OfType<RichTextBox>().Single();
                // Selects the first three characters of the heading to check that bold formatting
                // was applied.
                sozlesme.Select(sozlesme.Text.IndexOf("1. TANIMLAR"), 3);
                Assert.True(sozlesme.SelectionFont.Bold);
                form.GeriDugmesi.PerformClick();
                Assert.Equal(0, form.GecerliAdim);
                form.IleriDugmesi.PerformClick();
                form.KabulSecenegi.Checked = true;
                Assert.True(form.IleriDugmesi.Enabled);
                form.IleriDugmesi.PerformClick();
                Assert.Equal(2, form.GecerliAdim);

                // Cleared, since the Windows Script Host warning would open a modal box.
                foreach (CheckBox kutu in Denetimler(form).OfType<CheckBox>().Where(k => k.Text.Contains("kısayol")))
                    kutu.Checked = false;
                // Step 3 starts the install; the form must survive Close while on this step and
                // must not be disposed.
                form.IleriDugmesi.PerformClick();
                Assert.Equal(3, form.GecerliAdim);
                form.Close();
                Assert.False(form.IsDisposed);

                // Step 4 is reached only after the install finishes, so the test waits for it.
                Bekle(() => form.GecerliAdim == 4);
                Assert.True(form.Kuruldu);
                Assert.True(File.Exists(this.secenekler.ExeYolu));
                form.IleriDugmesi.PerformClick();
                // Next on the last step hides the form.
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void HosgeldinKarti_KuruluSurumuGosterirDahaYenisindeUyarir()
        {
            // Fake an existing install: an exe in the target folder and a registry entry whose
            // InstallLocation points at that folder.
            Directory.CreateDirectory(this.secenekler.HedefKlasor);
            File.WriteAllText(this.secenekler.ExeYolu, "kurulu");
            using (RegistryKey kayit = Registry.CurrentUser.CreateSubKey(this.secenekler.KayitAnahtari))
            {
                kayit.SetValue("InstallLocation", this.secenekler.HedefKlasor);
                kayit.SetValue("DisplayVersion", "1.0");
            }
            using (KurulumForm form = new KurulumForm(this.secenekler))
                Assert.Contains(Denetimler(form), c => c.Text.StartsWith("Bu bilgisayarda Tech Alışveriş ERP zaten kurulu (sürüm 1.0)."));

            // 9.0 counts as newer than the installer's own version, so the welcome text switches
            // to the warning.
            Registry.CurrentUser.OpenSubKey(this.secenekler.KayitAnahtari, true).SetValue("DisplayVersion", "9.0");
            using (KurulumForm form = new KurulumForm(this.secenekler))
                Assert.Contains(Denetimler(form), c => c.Text.StartsWith("Kurulu sürüm (9.0) bu kurulum programındakinden"));
        }
    }
}
