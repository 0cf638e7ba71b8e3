/*
 * Runs a five-page installer window. Each page is a panel in one shared content area, and
 * AdimGoster shows the single panel whose index equals the current step, then refreshes the
 * titles, the side-panel step and the bottom buttons. The constructor builds every page up front
 * and reads the installed version once, so the welcome page can warn about an overwrite or a
 * downgrade. On the options page, Next calls KurulumuBaslat: it copies the user's choices into the
 * shared KurulumSecenekleri, runs KurulumMotoru.Kur on a worker thread and gets progress back on
 * the UI thread. After a successful install, closing the window may start the installed program.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JalnoVel
{
    // Kurulum sihirbazı: Hoş geldiniz → Kullanım sözleşmesi → Seçenekler → Kurulum → Bitti.
    internal sealed class KurulumForm : Form
    {
        /// <summary>
        /// The step values are also indexes into AdimAdlari and sayfalar, so the five constants,
        /// the name array and the page array must keep the same order and length.
        /// </summary>
        private const int AdimHosgeldin = 0;
        private const int AdimSozlesme = 1;
        private const int AdimSecenekler = 2;
        private const int AdimKurulum = 3;
        private const int AdimBitti = 4;
        private static readonly string[] AdimAdlari = { "Hoş geldiniz", "Kullanım sözleşmesi", "Seçenekler", "Kurulum", "Bitti" };

        /// <summary>
        /// Used only as the last line of the side panel's footer text.
        /// </summary>
        private const string UygulamaUrl = "www.torverex.com";

        private readonly KurulumSecenekleri secenekler;
        private readonly YanPanel yan;
        private readonly Panel icerik;
        private readonly Label baslik;
        private readonly Label altBaslik;
        private readonly Panel[] sayfalar;
        private readonly ModernDugme btnGeri;
        private readonly ModernDugme btnIleri;
        private readonly ModernDugme btnIptal;
        private readonly RadioButton rbKabul;
        private readonly RadioButton rbRet;
        private readonly RichTextBox sozlesme;
        private readonly CheckBox chkMasaustu;
        private readonly CheckBox chkBaslat;
        private readonly CheckBox chkAc;
        private readonly ModernIlerleme ilerleme;
        private readonly Label lblYuzde;
        private readonly Label lblDurum;
        private readonly Label lblAdimlar;
        private readonly Label lblBitti;
        private readonly Image logo;
        private readonly Panel altSerit;
        /// <summary>
        /// Read once in the constructor. It is null when the registry has no matching entry for
        /// this target folder, which removes the version text and the downgrade warning from the
        /// welcome page.
        /// </summary>
        private readonly string kuruluSurum;
        /// <summary>
        /// The current step, changed only inside AdimGoster; the button handlers and the closing
        /// rules all branch on it.
        /// </summary>
        private int adim;
        /// <summary>
        /// True only while the worker task in KurulumuBaslat runs; OnFormClosing refuses every
        /// close request during that time.
        /// </summary>
        private bool kuruluyor;

        public KurulumForm(KurulumSecenekleri secenekler)
        {
            this.secenekler = secenekler;
            this.kuruluSurum = KurulumMotoru.KuruluSurum(secenekler);
            // LogoYukle returns an independent bitmap or null; the form owns it and disposes it in
            // Dispose.
            this.logo = LogoYukle();

            this.SuspendLayout();
            // Coordinates below are written for 96 DPI. Dpi auto-scaling resizes controls on
            // denser screens, and DugmeleriYerlestir scales its own offsets through Olc for the
            // same reason.
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Font = new Font("Segoe UI", 10F);
            this.Text = "Tech Alışveriş ERP Kurulumu";
            this.BackColor = Tema.Arka;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.ClientSize = new Size(820, 560);
            // ExtractAssociatedIcon reads the icon from the running assembly's own file.
            try
            { this.Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location); }
            catch (Exception)
            {
                // ikon yoksa varsayılan pencere ikonu kalır
            }

            // Sol yan panel
            this.yan = new YanPanel();
            this.yan.Dock = DockStyle.Left;
            this.yan.Width = 240;
            this.yan.Adimlar = AdimAdlari;
            this.yan.Logo = this.logo;
            // The footer is "Sürüm x" plus a line break only when a version is embedded, followed
            // by the web address; with an empty version the address stands alone.
            this.yan.AltBilgi = (string.IsNullOrEmpty(KurulumBilgisi.UygulamaSurumu) ? string.Empty : "Sürüm " + KurulumBilgisi.UygulamaSurumu + "\r\n") + UygulamaUrl;

            // Sayfa konteyneri
            this.icerik = new Panel();
            this.icerik.Dock = DockStyle.Fill;
            this.icerik.BackColor = Tema.Arka;
            this.baslik = new Label();
            this.baslik.Font = new Font("Segoe UI Semibold", 17F, FontStyle.Bold);
            this.baslik.ForeColor = Tema.Metin;
            this.baslik.Location = new Point(40, 32);
            this.baslik.Size = new Size(520, 40);
            this.baslik.AutoEllipsis = true;
            this.altBaslik = new Label();
            this.altBaslik.ForeColor = Tema.Soluk;
            this.altBaslik.Location = new Point(42, 74);
            this.altBaslik.Size = new Size(520, 24);
            this.altBaslik.AutoEllipsis = true;

            // Alt şerit
            this.altSerit = new Panel();
            this.altSerit.Dock = DockStyle.Bottom;
            this.altSerit.Height = 76;
            this.altSerit.BackColor = Color.White;
            // Draws a one-pixel separator along the strip's top edge in the theme's line colour.
            this.altSerit.Paint += delegate(object s, PaintEventArgs e)
            {
                using (Pen cizgi = new Pen(Tema.Cizgi))
                {
                    e.Graphics.DrawLine(cizgi, 0, 0, this.altSerit.Width, 0);
                }
            };
            // Cancel and Next start at the same point. Their final positions come from
            // DugmeleriYerlestir, based on which buttons are visible, so these locations are only
            // initial values.
            this.btnIptal = Dugme("İptal", false);
            this.btnIptal.Location = new Point(456, 20);
            this.btnGeri = Dugme("‹  Geri", false);
            this.btnGeri.Location = new Point(352, 20);
            this.btnIleri = Dugme("İleri  ›", true);
            this.btnIleri.Location = new Point(456, 20);
            this.altSerit.Controls.Add(this.btnGeri);
            this.altSerit.Controls.Add(this.btnIleri);
            this.altSerit.Controls.Add(this.btnIptal);
            // Re-runs the right-aligned button layout whenever the strip is resized, for example
            // by DPI scaling.
            this.altSerit.Resize += delegate { this.DugmeleriYerlestir(this.altSerit); };

            // Sayfalar
            this.sayfalar = new Panel[AdimAdlari.Length];
            // Every page uses the same 504×360 area under the title labels and starts hidden; only
            // AdimGoster makes one visible.
            for (int s = 0; s < this.sayfalar.Length; s++)
            {
                Panel sayfa = new Panel();
                sayfa.Location = new Point(40, 112);
                sayfa.Size = new Size(504, 360);
                sayfa.BackColor = Tema.Arka;
                sayfa.Visible = false;
                this.sayfalar[s] = sayfa;
                this.icerik.Controls.Add(sayfa);
            }

            // 0) Hoş geldiniz
            Panel hosgeldin = this.sayfalar[AdimHosgeldin];
            // Byte count of the embedded application. Zero or less means unknown, and a dash is
            // shown instead of a size.
            long uygulamaBoyutu = Program.UygulamaBoyutu();
            Metin(hosgeldin, "Tech Alışveriş ERP bu bilgisayara, yalnız bu Windows kullanıcısı için kurulacak. Devam etmek için İleri'ye basın.", 0, 0, 500, 46, Tema.Metin).Font = new Font("Segoe UI", 10.5F);
            // hy is the running top edge. Each BilgiKarti returns the next free y, so 60 becomes
            // 132 and then 204, where the note card is placed.
            int hy = 60;
            hy = BilgiKarti(hosgeldin, hy, "Kurulum klasörü", secenekler.HedefKlasor);
            // Bytes are shown in MiB with one decimal in Turkish number format; for example
            // 5,242,880 bytes gives "5,0 MB".
            hy = BilgiKarti(hosgeldin, hy, "Gereken alan", (uygulamaBoyutu > 0 ? (uygulamaBoyutu / 1048576.0).ToString("N1", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")) + " MB" : "—") + "  ·  Yönetici izni gerekmez");
            // An executable already in the target folder means this run replaces an existing
            // installation rather than being a first install.
            if (File.Exists(secenekler.ExeYolu))
            {
                string notMetni = "Bu bilgisayarda Tech Alışveriş ERP zaten kurulu" + (string.IsNullOrEmpty(this.kuruluSurum) ? string.Empty : " (sürüm " + this.kuruluSurum + ")") + ". Program dosyası güncellenir; lisans, SQL bağlantısı ve firma profili korunur. Önceki sürüm ImageOrganizer.exe.onceki olarak saklanır.";
                // A downgrade is flagged only when both versions are known and parse; otherwise
                // SurumKarsilastir returns 0. Example: installed 2.1.0 against packaged 2.0.5
                // compares greater than zero, so the orange warning text replaces the upgrade
                // note.
                bool kuruluDahaYeni = !string.IsNullOrEmpty(this.kuruluSurum) && !string.IsNullOrEmpty(KurulumBilgisi.UygulamaSurumu) && KurulumMotoru.SurumKarsilastir(this.kuruluSurum, KurulumBilgisi.UygulamaSurumu) > 0;
                if (kuruluDahaYeni)
                {
                    notMetni = "Kurulu sürüm (" + this.kuruluSurum + ") bu kurulum programındakinden (" + KurulumBilgisi.UygulamaSurumu + ") daha yeni. Devam ederseniz eski sürüme dönülür; lisans ve ayarlar korunur.";
                }
                NotKarti(hosgeldin, hy, notMetni, kuruluDahaYeni);
            }
            else
            {
                NotKarti(hosgeldin, hy, "Kurulumdan sonra Tech Alışveriş ERP ilk açılışta lisans anahtarınızı sorar; ardından kurulum sihirbazı SQL bağlantısını ve firma bilgilerini adım adım ayarlar.", false);
            }

            // 1) Kullanım sözleşmesi
            KartPanel sozlesmeKart = new KartPanel();
            sozlesmeKart.Location = new Point(0, 0);
            sozlesmeKart.Size = new Size(504, 278);
            sozlesmeKart.Padding = new Padding(14, 10, 4, 10);
            this.sozlesme = new RichTextBox();
            this.sozlesme.Dock = DockStyle.Fill;
            this.sozlesme.ReadOnly = true;
            this.sozlesme.BorderStyle = BorderStyle.None;
            this.sozlesme.BackColor = Color.White;
            this.sozlesme.ForeColor = Tema.Metin;
            this.sozlesme.Font = new Font("Segoe UI", 9.5F);
            this.sozlesme.DetectUrls = false;
            this.sozlesme.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.sozlesme.TabStop = true;
            sozlesmeKart.Controls.Add(this.sozlesme);
            this.sayfalar[AdimSozlesme].Controls.Add(sozlesmeKart);
            // The agreement text is loaded and its headings are bolded here, and again on every
            // visit to the page in AdimGoster.
            this.SozlesmeyiDoldur(Program.SozlesmeMetni());
            this.rbKabul = Radyo(this.sayfalar[AdimSozlesme], "Sözleşmenin koşullarını kabul ediyorum", 290);
            this.rbRet = Radyo(this.sayfalar[AdimSozlesme], "Kabul etmiyorum", 318);
            // Rejection is preselected, so Next stays disabled until the user chooses acceptance.
            this.rbRet.Checked = true;
            // Both radio buttons share a parent and are mutually exclusive, so every change of
            // choice also changes rbKabul; listening to that one button is enough.
            this.rbKabul.CheckedChanged += delegate { this.DugmeleriGuncelle(); };

            // 2) Seçenekler
            KartPanel secenekKarti = new KartPanel();
            secenekKarti.Location = new Point(0, 0);
            secenekKarti.Size = new Size(504, 124);
            // Kutu ticks every box, so both shortcuts are made unless the user clears them. The
            // values reach the options object only when installation starts.
            this.chkMasaustu = Kutu(secenekKarti, "Masaüstüne kısayol ekle", 18);
            this.chkBaslat = Kutu(secenekKarti, "Başlat menüsüne kısayol ekle", 52);
            Metin(secenekKarti, "Kısayollar Tech Alışveriş ERP adıyla oluşturulur.", 46, 88, 440, 22, Tema.Soluk).Font = new Font("Segoe UI", 9F);
            this.sayfalar[AdimSecenekler].Controls.Add(secenekKarti);
            // 138 sits just below the 124-high options card; the returned 210 is where the note
            // card goes.
            int yy = BilgiKarti(this.sayfalar[AdimSecenekler], 138, "Kurulum klasörü", secenekler.HedefKlasor);
            NotKarti(this.sayfalar[AdimSecenekler], yy, "Kur'a basınca program dosyası kopyalanır ve SHA256 ile doğrulanır. Ayarlarınız ve lisansınız (%LOCALAPPDATA%\\MitalixERP) değişmez. Kaldırmak için: Ayarlar → Uygulamalar → Tech Alışveriş ERP.", false);

            // 3) Kurulum (ilerleme)
            this.lblYuzde = Metin(this.sayfalar[AdimKurulum], "0%", 0, 6, 200, 48, Tema.Metin);
            this.lblYuzde.Font = new Font("Segoe UI Semibold", 24F, FontStyle.Bold);
            this.ilerleme = new ModernIlerleme();
            this.ilerleme.Location = new Point(2, 64);
            this.ilerleme.Size = new Size(498, 12);
            this.sayfalar[AdimKurulum].Controls.Add(this.ilerleme);
            this.lblDurum = Metin(this.sayfalar[AdimKurulum], "Hazırlanıyor...", 0, 88, 500, 24, Tema.Metin);
            // Completed stages pile up here, one line each, through IlerlemeGoster.
            this.lblAdimlar = Metin(this.sayfalar[AdimKurulum], string.Empty, 0, 124, 500, 220, Tema.Soluk);

            // 4) Bitti
            OnayIsareti dairesi = new OnayIsareti();
            dairesi.Location = new Point(0, 0);
            dairesi.Size = new Size(64, 64);
            this.sayfalar[AdimBitti].Controls.Add(dairesi);
            this.lblBitti = Metin(this.sayfalar[AdimBitti], string.Empty, 84, 2, 416, 132, Tema.Metin);
            this.chkAc = Kutu(this.sayfalar[AdimBitti], "Tech Alışveriş ERP'yi şimdi başlat", 146);
            this.chkAc.Left = 82;
            // Launching after finish defaults to off for test installs (a shortcut folder was
            // given) and to on otherwise.
            this.chkAc.Checked = !secenekler.TestKurulumu;

            this.icerik.Controls.Add(this.baslik);
            this.icerik.Controls.Add(this.altBaslik);
            this.icerik.Controls.Add(this.altSerit);
            this.Controls.Add(this.icerik);
            this.Controls.Add(this.yan);

            this.btnIleri.Click += delegate { this.IleriTiklandi(); };
            // Back acts only from the agreement or options page; the button is hidden elsewhere,
            // and this check also keeps it from acting there.
            this.btnGeri.Click += delegate
            {
                if (this.adim == AdimSozlesme || this.adim == AdimSecenekler)
                {
                    this.AdimGoster(this.adim - 1);
                }
            };
            // Closing goes through OnFormClosing, which asks for confirmation before installation
            // starts.
            this.btnIptal.Click += delegate { this.Close(); };
            // Enter presses Next, so keyboard users go through IleriTiklandi with the same checks.
            this.AcceptButton = this.btnIleri;
            this.ResumeLayout(false);
            this.PerformLayout();
            // Buttons are placed only after layout, when the scaled sizes and the strip's real
            // width are known. Then the wizard opens on the welcome page.
            this.DugmeleriYerlestir(this.altSerit);
            this.AdimGoster(AdimHosgeldin);
        }

        // Test ve altyapı kancaları (otomatik UI testi için):
        // kurulum başarılı biterse true olur
        public bool Kuruldu { get; private set; }
        /// <summary>
        /// Read-only views of the current step and key controls for automated UI tests; GecerliAdim
        /// uses the step constants above.
        /// </summary>
        internal int GecerliAdim { get { return this.adim; } }
        internal Button IleriDugmesi { get { return this.btnIleri; } }
        internal Button GeriDugmesi { get { return this.btnGeri; } }
        internal Button IptalDugmesi { get { return this.btnIptal; } }
        internal RadioButton KabulSecenegi { get { return this.rbKabul; } }
        internal RadioButton RetSecenegi { get { return this.rbRet; } }
        internal string SozlesmeIcerigi { get { return this.sozlesme.Text; } }

        /// <summary>
        /// Jumps to any step with sample content and runs no installation. The install page gets
        /// one progress report with the given percentage and text (a copy message if none is
        /// given). The finish page gets text built from an otherwise empty result, so neither the
        /// same-version line nor the backup line appears.
        /// </summary>
        internal void TestAdimiGoster(int hedefAdim, int yuzde, string durum)
        {
            if (hedefAdim == AdimKurulum)
            {
                this.IlerlemeGoster(new KurulumIlerlemesi(durum != null ? durum : "Program dosyası kopyalanıyor...", yuzde));
            }
            if (hedefAdim == AdimBitti)
            {
                this.lblBitti.Text = this.BittiMetni(new KurulumSonucu { ExeYolu = this.secenekler.ExeYolu });
            }
            this.AdimGoster(hedefAdim);
        }

        /// <summary>
        /// Every close is vetoed while the worker runs. Before the install step, a user-initiated
        /// close asks first with No as the default. On the install and finish pages, or for other
        /// close reasons, the window closes directly.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (this.kuruluyor)
            {
                e.Cancel = true; // kopyalama sürerken pencere kapanmaz
                return;
            }
            if (e.CloseReason == CloseReason.UserClosing && this.adim < AdimKurulum)
            {
                if (MessageBox.Show(this, "Kurulumdan çıkılsın mı? Tech Alışveriş ERP kurulmayacak.", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            base.OnFormClosing(e);
        }

        // Pencere kapandıktan sonra (Form hâlâ Dispose edilmedi) programı başlat
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Runs after the window has closed. The program is started only if the install
            // completed, the launch box is ticked and the executable is still on disk.
            base.OnFormClosed(e);
            if (this.Kuruldu && this.chkAc.Checked && File.Exists(this.secenekler.ExeYolu))
            {
                try
                {
                    ProcessStartInfo bilgi = new ProcessStartInfo(this.secenekler.ExeYolu);
                    bilgi.WorkingDirectory = this.secenekler.HedefKlasor;
                    // Shell execution starts the executable as its own process, with the install
                    // folder as working directory. A start failure only shows an information
                    // message, since the installation itself succeeded.
                    bilgi.UseShellExecute = true;
                    Process.Start(bilgi);
                }
                catch (Exception)
                {
                    MessageBox.Show("Tech Alışveriş ERP kuruldu ama başlatılamadı. Masaüstündeki veya Başlat menüsündeki kısayoldan açın.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        // Logo kopyasını serbest bırak
        protected override void Dispose(bool disposing)
        {
            // Only the logo copy made by LogoYukle is released here; the base class disposes the
            // child controls.
            if (disposing && this.logo != null)
            {
                this.logo.Dispose();
            }
            base.Dispose(disposing);
        }

        // --------------------------------------------------------------
        // Gezinme
        // --------------------------------------------------------------

        private void IleriTiklandi()
        {
            // Next depends on the step: welcome advances, the agreement advances only when
            // accepted, options starts the install, the install page ignores it and finish closes
            // the window.
            switch (this.adim)
            {
                case AdimHosgeldin:
                    this.AdimGoster(AdimSozlesme);
                    break;
                case AdimSozlesme:
                    if (this.rbKabul.Checked)
                    {
                        this.AdimGoster(AdimSecenekler);
                    }
                    break;
                case AdimSecenekler:
                    this.KurulumuBaslat();
                    break;
                case AdimKurulum:
                    break; // kurulum sürerken ileri yok
                case AdimBitti:
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// It is async void so the click path can call it directly. Every exception from the worker
        /// is caught below, turned into a message, and the user is left on the options page.
        /// </summary>
        private async void KurulumuBaslat()
        {
            if (!this.rbKabul.Checked)
            {
                // buton pasif; yine de emniyet: sözleşmeye dön
                this.AdimGoster(AdimSozlesme);
                return;
            }
            // Retry checks again for a running copy from the same folder; Cancel returns with
            // nothing changed, still on the options page.
            while (KurulumMotoru.UygulamaAcikMi(this.secenekler))
            {
                if (MessageBox.Show(this, "Tech Alışveriş ERP şu anda açık. Programı kapatıp Yeniden dene'ye basın.\r\n(Açık bir işlem varsa önce bitmesini bekleyin.)", this.Text, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry)
                {
                    continue;
                }
                return;
            }
            // The engine reads the shortcut choices from the shared options object, so they are
            // copied in just before it starts.
            this.secenekler.Masaustu = this.chkMasaustu.Checked;
            this.secenekler.BaslatMenusu = this.chkBaslat.Checked;

            // Closing is refused from here until the finally block, and AdimGoster also hides the
            // window's close box on the install step.
            this.kuruluyor = true;
            this.lblAdimlar.Text = string.Empty;
            this.lblDurum.ForeColor = Tema.Metin;
            this.IlerlemeGoster(new KurulumIlerlemesi("Hazırlanıyor...", 0));
            this.AdimGoster(AdimKurulum);

            // Created on the UI thread, so reports the engine makes on the worker thread are
            // posted back, and IlerlemeGoster can safely touch controls.
            Progress<KurulumIlerlemesi> bildirim = new Progress<KurulumIlerlemesi>(this.IlerlemeGoster);
            KurulumSonucu sonuc = null;
            string hata = null;
            // Stays true unless the engine's own error says the previous executable could not be
            // put back.
            bool oncekiYerinde = true;
            try
            {
                sonuc = await Task.Run(delegate
                {
                    // The embedded stream is opened on the worker thread and disposed after Kur
                    // returns. A null stream is passed on with length 0, and Kur rejects it as an
                    // unreadable package.
                    using (Stream kaynak = Program.UygulamaAkisiAc())
                    {
                        return KurulumMotoru.Kur(this.secenekler, kaynak, kaynak == null ? 0L : kaynak.Length, KurulumBilgisi.UygulamaSha256, KurulumBilgisi.UygulamaSurumu, bildirim);
                    }
                });
            }
            catch (KurulumHatasi ex)
            {
                // The engine's message is already written for the user, and its OncekiYerinde flag
                // decides the extra line about the previous installation.
                hata = ex.Message;
                oncekiYerinde = ex.OncekiYerinde;
            }
            catch (UnauthorizedAccessException)
            {
                hata = "Kurulum klasörüne yazma izni yok. Kurulum programını kendi Windows kullanıcınızla çalıştırın.";
            }
            catch (IOException)
            {
                hata = "Dosya yazılamadı. Disk alanını kontrol edin ve Tech Alışveriş ERP açıksa kapatıp yeniden deneyin.";
            }
            catch (Exception ex) // güvenlik ağı: kurulum sessizce sonsuza dek askıda kalmaz
            {
                hata = "Beklenmeyen bir hata oluştu (" + ex.GetType().Name + ").";
            }
            finally
            {
                // Cleared before any dialog is shown, so once the error or finish state is
                // reached, closing is no longer blocked.
                this.kuruluyor = false;
            }

            // On failure the user goes back to the options page, where Kur can be pressed again.
            if (hata != null)
            {
                this.lblDurum.ForeColor = Tema.Hata;
                this.lblDurum.Text = "Kurulum tamamlanamadı.";
                MessageBox.Show(this, "Kurulum tamamlanamadı:\r\n\r\n" + hata + (oncekiYerinde ? "\r\n\r\nÖnceki kurulum (varsa) yerinde bırakıldı." : string.Empty), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.AdimGoster(AdimSecenekler);
                return;
            }

            // Kuruldu is set before the finish page is shown, so OnFormClosed can launch the
            // program later.
            this.Kuruldu = true;
            this.lblBitti.Text = this.BittiMetni(sonuc);
            this.AdimGoster(AdimBitti);
            // The secondary steps (uninstall script, shortcuts, marker file, registry) do not fail
            // the install; their collected warnings are listed as bullet lines.
            if (sonuc.Uyarilar.Count > 0)
            {
                MessageBox.Show(this, "Tech Alışveriş ERP kuruldu ve kullanılabilir. Tamamlanamayan adımlar:\r\n\r\n• " + string.Join("\r\n• ", sonuc.Uyarilar.ToArray()), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Builds the finish text. The same-version sentence wins over the backup sentence; when
        /// both flags are false, only the opening and closing paragraphs remain.
        /// </summary>
        private string BittiMetni(KurulumSonucu sonuc)
        {
            string metin = "Tech Alışveriş ERP bu bilgisayara kuruldu.\r\n\r\n";
            if (sonuc.AyniSurum)
            {
                metin += "Bu sürüm zaten kuruluydu; kısayollar ve kayıt yenilendi.\r\n\r\n";
            }
            else if (sonuc.OncekiSaklandi)
            {
                metin += "Önceki sürüm ImageOrganizer.exe.onceki olarak saklandı.\r\n\r\n";
            }
            metin += "İlk açılışta lisans anahtarınızı girin; ardından kurulum sihirbazı SQL bağlantısını ve firma bilgilerini adım adım sorar.";
            return metin;
        }

        /// <summary>
        /// Handles each progress report on the UI thread: it moves the bar, updates the percentage,
        /// replaces the status line and may add a ticked stage line.
        /// </summary>
        private void IlerlemeGoster(KurulumIlerlemesi bilgi)
        {
            if (bilgi == null)
            {
                return;
            }
            this.ilerleme.Deger = bilgi.Yuzde;
            this.lblYuzde.Text = bilgi.Yuzde + "%";
            this.lblDurum.Text = bilgi.Metin;
            // Copy reports repeat with changing megabyte counts, so they are excluded here. Every
            // other report above 0% becomes one ticked line, e.g. "Kurulum klasörü
            // hazırlanıyor..." at 5%, while the 0% "Hazırlanıyor..." report adds nothing.
            if (!bilgi.Metin.StartsWith("Program dosyası kopyalanıyor...", StringComparison.Ordinal) && bilgi.Yuzde > 0)
            {
                // tamamlanan bir kurulum aşaması → tik
                this.lblAdimlar.Text += "✓  " + bilgi.Metin + "\r\n";
            }
            else if (bilgi.Metin.StartsWith("Program dosyası kopyalanıyor...", StringComparison.Ordinal) && this.lblAdimlar.Text.IndexOf("kopyalanıyor", StringComparison.Ordinal) < 0)
            {
                // The first copy report adds one fixed line; later copy reports find
                // "kopyalanıyor" already in the text and add nothing.
                this.lblAdimlar.Text += "✓  Program dosyası kopyalanıyor\r\n";
            }
        }

        /// <summary>
        /// The only place the step changes: it shows one page, updates the side panel, sets titles
        /// and buttons, and moves focus.
        /// </summary>
        private void AdimGoster(int yeniAdim)
        {
            this.adim = yeniAdim;
            for (int s = 0; s < this.sayfalar.Length; s++)
            {
                this.sayfalar[s].Visible = (s == yeniAdim);
            }
            // On the finish step the side panel receives the step count (5) instead of the last
            // index (4).
            this.yan.Adim = (yeniAdim == AdimBitti ? AdimAdlari.Length : yeniAdim);

            switch (yeniAdim)
            {
                case AdimHosgeldin:
                    this.baslik.Text = "Tech Alışveriş ERP'ye hoş geldiniz";
                    this.altBaslik.Text = "Kurulum sihirbazı birkaç adımda programı hazırlayacak.";
                    break;
                case AdimSozlesme:
                    this.baslik.Text = "Kullanım sözleşmesi";
                    this.altBaslik.Text = "Devam etmeden önce lütfen sözleşmeyi okuyup kabul edin.";
                    break;
                case AdimSecenekler:
                    this.baslik.Text = "Kurulum seçenekleri";
                    this.altBaslik.Text = "Kısayolları seçin ve kurulumu başlatın.";
                    break;
                case AdimKurulum:
                    this.baslik.Text = "Kuruluyor";
                    this.altBaslik.Text = "Lütfen bekleyin; bu genellikle birkaç saniye sürer.";
                    break;
                case AdimBitti:
                    this.baslik.Text = "Kurulum tamamlandı";
                    this.altBaslik.Text = "Tech Alışveriş ERP kullanıma hazır.";
                    break;
            }

            this.DugmeleriGuncelle();
            if (yeniAdim == AdimSozlesme)
            {
                // Mono's RichTextBox ignores SelectionFont set before its handle exists, so the
                // headings are bolded again now that the page is shown.
                this.SozlesmeyiDoldur(this.sozlesme.Text);
                // Puts the caret at the start and scrolls to it, so every visit begins at the top
                // of the agreement.
                this.sozlesme.Select(0, 0);
                this.sozlesme.ScrollToCaret();
            }
            // Focus goes to Next only when it can be pressed; it is hidden on the install page.
            if (this.btnIleri.Enabled && this.btnIleri.Visible)
            {
                this.btnIleri.Focus();
            }
        }

        /// <summary>
        /// Matches button visibility, Next's label and Next's enabled state to the current step. On
        /// the install page Next is hidden and keeps its previous label and state.
        /// </summary>
        private void DugmeleriGuncelle()
        {
            this.btnGeri.Visible = this.adim == AdimSozlesme || this.adim == AdimSecenekler;
            this.btnIptal.Visible = this.adim < AdimKurulum;
            this.btnIleri.Visible = this.adim != AdimKurulum;
            switch (this.adim)
            {
                case AdimHosgeldin:
                    this.btnIleri.Text = "İleri  ›";
                    this.btnIleri.Enabled = true;
                    break;
                case AdimSozlesme:
                    this.btnIleri.Text = "İleri  ›";
                    this.btnIleri.Enabled = this.rbKabul.Checked;
                    break;
                case AdimSecenekler:
                    this.btnIleri.Text = "Kur";
                    // Acceptance is checked again on the options page, so Kur stays disabled
                    // unless the agreement is accepted.
                    this.btnIleri.Enabled = this.rbKabul.Checked;
                    break;
                case AdimBitti:
                    this.btnIleri.Text = "Bitir";
                    this.btnIleri.Enabled = true;
                    break;
            }
            // kurulum sırasında X ile kapatılamaz
            this.ControlBox = this.adim != AdimKurulum;
            // Visibility may have changed, so the strip is laid out again to close any gaps.
            this.DugmeleriYerlestir(this.altSerit);
        }

        // Alt şeridi DPI'ya göre yerleştirir (İptal → İleri → Geri), Bitti ve Kurulum adımlarında iptal gizlenir.
        private void DugmeleriYerlestir(Panel serit)
        {
            // Places the visible buttons from the right edge leftward in the order Cancel, Next,
            // Back, skipping hidden ones. Example at 100% on a 580-wide strip with widths 104 and
            // 128: x starts at 556, Cancel goes to 452, Next to 314 and Back to 200.
            int x = serit.ClientSize.Width - Olc(24);
            int bosluk = Olc(10);
            // These flags repeat the visibility rules of DugmeleriGuncelle in the order of the
            // butonlar array below; both must be kept in step.
            bool[] gorunur = { this.adim < AdimKurulum, this.adim != AdimKurulum, this.adim == AdimSozlesme || this.adim == AdimSecenekler };
            ModernDugme[] butonlar = { this.btnIptal, this.btnIleri, this.btnGeri };
            for (int s = 0; s < butonlar.Length; s++)
            {
                ModernDugme dugme = butonlar[s];
                if (!gorunur[s])
                {
                    continue;
                }
                dugme.Left = x - dugme.Width;
                x = dugme.Left - bosluk;
            }
            // All three buttons are centred vertically using Next's height, e.g. (76 − 38) / 2 =
            // 19 at 100%.
            int y = (serit.ClientSize.Height - this.btnIleri.Height) / 2;
            this.btnIptal.Top = this.btnIleri.Top = this.btnGeri.Top = y;
        }

        /// <summary>
        /// Example: 24 at a factor of 1.25 gives 30.
        /// </summary>
        private int Olc(int deger)
        {
            // DPI ölçekli değer (96 DPI = %100; 120 DPI = 1.25)
            return (int)Math.Round(deger * Tema.Olcek(this));
        }

        // Sözleşme metninde "1. MADDE ..." ve tamamen büyük harfli başlıklar kalın gösterilir.
        private void SozlesmeyiDoldur(string metin)
        {
            // CRLF becomes LF, so each line is followed by exactly one character; the offset
            // arithmetic below relies on that to select the right range.
            this.sozlesme.Text = (metin == null ? string.Empty : metin).Replace("\r\n", "\n");
            // A heading is either one or two digits, a dot, whitespace and then uppercase Turkish
            // letters, spaces or commas (e.g. "3. GİZLİLİK"), or twelve or more uppercase letters
            // and spaces (e.g. "GENEL HÜKÜMLER").
            Regex baslikDesen = new Regex(@"^(\d{1,2}\.\s+[A-ZÇĞİÖŞÜ ,]+|[A-ZÇĞİÖŞÜ ]{12,})$");
            // Not disposed: Mono's RichTextBox keeps this Font object and measures with it later.
            Font kalin = new Font(this.sozlesme.Font, FontStyle.Bold);
            int konum = 0;
            foreach (string satir in this.sozlesme.Text.Split('\n'))
            {
                // Matching uses the trimmed line, but the selection covers the whole untrimmed
                // line from its start offset.
                if (satir.Length > 0 && baslikDesen.IsMatch(satir.Trim()))
                {
                    this.sozlesme.Select(konum, satir.Length);
                    this.sozlesme.SelectionFont = kalin;
                }
                // Moves past the line and its newline; for example, lines of 10 and 0 characters
                // put the third line at offset 12.
                konum += satir.Length + 1;
            }
            // Clears the last heading selection so no text stays highlighted.
            this.sozlesme.Select(0, 0);
        }

        private ModernDugme Dugme(string metin, bool birincil)
        {
            ModernDugme dugme = new ModernDugme();
            dugme.Text = metin;
            dugme.Birincil = birincil;
            // The primary button (Next) is wider and bold: 128×38, against 104×38 for Back and
            // Cancel.
            dugme.Size = new Size(birincil ? 128 : 104, 38);
            dugme.Font = birincil ? new Font("Segoe UI Semibold", 10F, FontStyle.Bold) : new Font("Segoe UI", 10F);
            return dugme;
        }

        /// <summary>
        /// Adds a transparent label to the parent and returns it, so callers can change its font.
        /// </summary>
        private static Label Metin(Control ust, string metin, int x, int y, int w, int h, Color renk)
        {
            Label etiket = new Label();
            etiket.Text = metin;
            etiket.ForeColor = renk;
            etiket.BackColor = Color.Transparent;
            etiket.Location = new Point(x, y);
            etiket.Size = new Size(w, h);
            ust.Controls.Add(etiket);
            return etiket;
        }

        // Etiket + değer içeren bilgi satırı kartı (hoş geldiniz, seçenekler, kurulum klasörü)
        private static int BilgiKarti(Control ust, int y, string ad, string deger)
        {
            // A 62-high card with a small uppercase caption above a value that is cut with an
            // ellipsis when too long.
            KartPanel kart = new KartPanel();
            kart.Location = new Point(0, y);
            kart.Size = new Size(504, 62);
            Metin(kart, ad.ToUpperInvariant(), 16, 9, 470, 18, Tema.Soluk).Font = new Font("Segoe UI Semibold", 8F, FontStyle.Bold);
            Label icerik = Metin(kart, deger, 16, 29, 470, 24, Tema.Metin);
            icerik.AutoEllipsis = true;
            ust.Controls.Add(kart);
            // The next free top: card height 62 plus a 10-pixel gap.
            return y + 72;
        }

        // Mavi/turuncu bilgi notu
        private static void NotKarti(Control ust, int y, string metin, bool uyari)
        {
            KartPanel kart = new KartPanel();
            kart.Location = new Point(0, y);
            kart.Size = new Size(504, 92);
            // uyari selects the orange warning palette and a "!" badge; otherwise the card is blue
            // with an "i" badge.
            kart.Dolgu = uyari ? Tema.UyariAcik : Tema.VurguAcik;
            kart.Cerceve = uyari ? Color.FromArgb(253, 186, 116) : Color.FromArgb(191, 213, 252);
            Label isaret = Metin(kart, uyari ? "!" : "i", 14, 12, 22, 22, Color.White);
            isaret.TextAlign = ContentAlignment.MiddleCenter;
            isaret.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            isaret.BackColor = uyari ? Tema.Uyari : Tema.Vurgu;
            Metin(kart, metin, 46, 10, 446, 76, uyari ? Tema.Uyari : Tema.Metin).Font = new Font("Segoe UI", 9.5F);
            ust.Controls.Add(kart);
        }

        /// <summary>
        /// Radio buttons added to the same parent form one exclusive group.
        /// </summary>
        private static RadioButton Radyo(Control ust, string metin, int y)
        {
            RadioButton secenek = new RadioButton();
            secenek.Text = metin;
            secenek.ForeColor = Tema.Metin;
            secenek.Location = new Point(2, y);
            secenek.Size = new Size(480, 26);
            secenek.Cursor = Cursors.Hand;
            ust.Controls.Add(secenek);
            return secenek;
        }

        private static CheckBox Kutu(Control ust, string metin, int y)
        {
            CheckBox secenek = new CheckBox();
            secenek.Text = metin;
            secenek.ForeColor = Tema.Metin;
            secenek.BackColor = Color.Transparent;
            // Every checkbox starts ticked, including the launch box, which the constructor then
            // overrides for test installs.
            secenek.Checked = true;
            secenek.Location = new Point(18, y);
            secenek.Size = new Size(460, 28);
            secenek.Cursor = Cursors.Hand;
            ust.Controls.Add(secenek);
            return secenek;
        }

        // Gömülü logonun kopyası (yan panel için)
        private static Image LogoYukle()
        {
            try
            {
                // LogoKaynagi names a manifest resource; a missing resource gives a null stream
                // and so no logo.
                using (Stream akis = Assembly.GetExecutingAssembly().GetManifestResourceStream(Program.LogoKaynagi))
                {
                    if (akis == null)
                    {
                        return null;
                    }
                    using (Image orijinal = Image.FromStream(akis))
                    {
                        // Copied into a new Bitmap so the image no longer depends on the stream,
                        // which closes when the using blocks end; this copy is what the form later
                        // disposes.
                        return new Bitmap(orijinal);
                    }
                }
            }
            catch (Exception)
            {
                // Any load or decode failure also means no logo, and the wizard still opens.
                return null;
            }
        }
    }
}
