/*
 * Defines a color palette and a set of owner-drawn Windows Forms controls for an installer wizard:
 * a rounded button, a pill-shaped progress bar, a rounded card panel, a gradient sidebar with a
 * numbered step list, and a success badge. Each control turns on user painting with double
 * buffering and draws itself entirely in OnPaint. Rounded shapes share Tema.Yuvarlak, and pixel
 * sizes are multiplied by Tema.Olcek so the layout grows with screen DPI. Controls that clear with
 * their parent's BackColor imitate transparency against that parent.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace JalnoVel
{
    internal static class Tema
    {
        /// <summary>
        /// Palette read by the controls below; colors needed in only one place are written inline
        /// where they are drawn.
        /// </summary>
        public static readonly Color Arka = Color.FromArgb(246, 248, 251);
        public static readonly Color Beyaz = Color.White;
        public static readonly Color YanUst = Color.FromArgb(10, 31, 61);
        public static readonly Color YanAlt = Color.FromArgb(24, 62, 118);
        public static readonly Color YanSoluk = Color.FromArgb(148, 163, 184);
        public static readonly Color Vurgu = Color.FromArgb(47, 111, 237);
        public static readonly Color VurguKoyu = Color.FromArgb(29, 86, 200);
        public static readonly Color VurguAcik = Color.FromArgb(232, 240, 254);
        public static readonly Color Metin = Color.FromArgb(16, 42, 79);
        public static readonly Color Soluk = Color.FromArgb(92, 103, 118);
        public static readonly Color Cizgi = Color.FromArgb(226, 232, 240);
        public static readonly Color Tamam = Color.FromArgb(5, 150, 105);
        public static readonly Color Uyari = Color.FromArgb(180, 83, 9);
        public static readonly Color UyariAcik = Color.FromArgb(255, 247, 237);
        public static readonly Color Hata = Color.FromArgb(185, 28, 28);

        /// <summary>
        /// Builds a closed rounded rectangle from four 90° corner arcs, clockwise from the
        /// top-left; the caller disposes the path. The diameter is twice the radius, capped by the
        /// shorter side and floored at 0.1 so AddArc never gets a zero size. Example: a 100×30
        /// rectangle with radius 8 gets 16-pixel corners, while radius 20 caps the diameter at 30
        /// and yields a pill.
        /// </summary>
        public static GraphicsPath Yuvarlak(RectangleF r, float yaricap)
        {
            GraphicsPath yol = new GraphicsPath();
            float cap = Math.Max(0.1f, Math.Min(yaricap * 2f, Math.Min(r.Width, r.Height)));
            yol.AddArc(r.X, r.Y, cap, cap, 180, 90);
            yol.AddArc(r.Right - cap, r.Y, cap, cap, 270, 90);
            yol.AddArc(r.Right - cap, r.Bottom - cap, cap, cap, 0, 90);
            yol.AddArc(r.X, r.Bottom - cap, cap, cap, 90, 90);
            yol.CloseFigure();
            return yol;
        }

        /// <summary>
        /// Ratio of the desktop DPI to 96, read from a screen Graphics; 144 DPI gives 1.5.
        /// </summary>
        public static float Olcek(Control c)
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                return g.DpiX / 96f;
        }
    }

    /// <summary>
    /// Owner-drawn button with rounded corners; Birincil selects the filled accent style instead of
    /// the outlined white one.
    /// </summary>
    internal sealed class ModernDugme : Button
    {
        /// <summary>
        /// Hover and pressed flags choose the fill color; each mouse handler updates them and
        /// invalidates to repaint.
        /// </summary>
        private bool uzerinde;
        private bool basili;
        public bool Birincil { get; set; }

        public ModernDugme()
        {
            // UserPaint hands all drawing to OnPaint, and double buffering with
            // AllPaintingInWmPaint avoids flicker while repainting.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            Cursor = Cursors.Hand;
            BackColor = Color.Transparent;
        }

        protected override void OnMouseEnter(EventArgs e) { uzerinde = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Leaving also clears the pressed flag, so dragging out of a pressed button does not keep
        /// the dark fill.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { uzerinde = false; basili = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { basili = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { basili = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Clearing with the parent's color lets the corners outside the rounded shape blend
            // in; without a parent the theme background is used.
            g.Clear(Parent != null ? Parent.BackColor : Tema.Arka);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float olcek = Tema.Olcek(this);
            // Insetting by half a pixel puts the 1-pixel border on pixel centers so it stays
            // sharp, and shrinking by 1.5 keeps the right and bottom edges inside the control.
            RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            Color dolgu, cerceve, metin;
            if (Birincil)
            {
                // State priority is disabled, then pressed, then hover, then normal; primary
                // buttons reuse the fill as the border, so they show no separate outline.
                dolgu = !Enabled ? Color.FromArgb(165, 190, 240) : basili ? Tema.VurguKoyu
                        : uzerinde ? Color.FromArgb(38, 98, 220) : Tema.Vurgu;
                cerceve = dolgu;
                metin = Color.White;
            }
            else
            {
                dolgu = !Enabled ? Tema.Arka : basili ? Tema.Cizgi
                        : uzerinde ? Color.FromArgb(241, 245, 249) : Color.White;
                cerceve = Color.FromArgb(203, 213, 225);
                metin = Enabled ? Tema.Metin : Tema.YanSoluk;
            }
            // Corner radius scales with DPI: 8 px at 96 DPI, 12 px at 144 DPI.
            using (GraphicsPath yol = Tema.Yuvarlak(r, 8f * olcek))
            using (SolidBrush f = new SolidBrush(dolgu))
            using (Pen pen = new Pen(cerceve))
            {
                g.FillPath(f, yol);
                g.DrawPath(pen, yol);
            }
            // Focus ring is a dotted inner outline inset by 3 scaled pixels, drawn only when
            // keyboard focus cues are shown; translucent white on primary buttons, accent on
            // secondary ones.
            if (Focused && ShowFocusCues && Enabled)
            {
                using (GraphicsPath yol = Tema.Yuvarlak(RectangleF.Inflate(r, -3f * olcek, -3f * olcek), 6f * olcek))
                using (Pen odak = new Pen(Birincil ? Color.FromArgb(200, 255, 255, 255) : Tema.Vurgu, 1.2f * olcek))
                {
                    odak.DashStyle = DashStyle.Dot;
                    g.DrawPath(odak, yol);
                }
            }
            // Text is centered on one line over the whole client area, independent of the inset
            // shape.
            TextRenderer.DrawText(g, Text, Font, ClientRectangle, metin,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }

    /// <summary>
    /// Rounded pill-shaped progress bar that shows Deger as a percentage.
    /// </summary>
    internal sealed class ModernIlerleme : Control
    {
        private int deger;
        public ModernIlerleme()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public int Deger
        {
            get { return deger; }
            // Values are clamped to 0–100 before repainting, so 150 shows as 100 and -5 as 0.
            set { deger = Math.Max(0, Math.Min(100, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Parent != null ? Parent.BackColor : Tema.Arka);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            RectangleF r = new RectangleF(0, 0, Width - 1, Height - 1);
            // A radius of half the height makes both the track and the fill pill-shaped.
            float yaricap = Height / 2f;
            using (GraphicsPath yol = Tema.Yuvarlak(r, yaricap))
            using (SolidBrush f = new SolidBrush(Tema.Cizgi))
                g.FillPath(f, yol);

            // At 0 only the gray track is drawn.
            if (deger > 0)
            {
                // Fill width is proportional but never below the height, so small values still
                // show a whole rounded cap: with Width 401, Height 10 and Deger 1 the 4 px width
                // becomes 10 px, while Deger 50 gives 200 px.
                float genislik = Math.Max(Height, ((Width - 1) * deger) / 100f);
                // The gradient spans the whole control rather than only the fill, so colors stay
                // anchored to the track as the bar grows; Math.Max(1, Width) keeps the brush
                // rectangle non-empty.
                using (GraphicsPath yol = Tema.Yuvarlak(new RectangleF(0, 0, genislik, Height - 1), yaricap))
                using (LinearGradientBrush f = new LinearGradientBrush(new RectangleF(0, 0, Math.Max(1, Width), Height),
                    Color.FromArgb(56, 189, 248), Tema.Vurgu, 0f))
                    g.FillPath(f, yol);
            }
        }
    }

    /// <summary>
    /// Rounded card with configurable fill and border colors, defaulting to white with the line
    /// color.
    /// </summary>
    internal sealed class KartPanel : Panel
    {
        public KartPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Dolgu = Color.White;
            Cerceve = Tema.Cizgi;
        }

        public Color Dolgu { get; set; }
        public Color Cerceve { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Parent != null ? Parent.BackColor : Tema.Arka);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Corner radius is 10 scaled pixels, with the same half-pixel inset as the button.
            using (GraphicsPath yol = Tema.Yuvarlak(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), 10f * Tema.Olcek(this)))
            using (SolidBrush f = new SolidBrush(Dolgu))
            using (Pen pen = new Pen(Cerceve))
            {
                g.FillPath(f, yol);
                g.DrawPath(pen, yol);
            }
        }
    }

    /// <summary>
    /// Dark sidebar that paints an optional logo, a three-part title, a vertical list of numbered
    /// steps with their progress state, and an optional footer.
    /// </summary>
    internal sealed class YanPanel : Panel
    {
        /// <summary>
        /// Index of the current step; setting Adim repaints the sidebar.
        /// </summary>
        private int adim;
        public YanPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public string[] Adimlar { get; set; }
        public Image Logo { get; set; }
        public string AltBilgi { get; set; }

        public int Adim
        {
            get { return adim; }
            set { adim = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            float olcek = Tema.Olcek(this);

            // A 90° angle runs the gradient from YanUst at the top to YanAlt at the bottom.
            using (LinearGradientBrush f = new LinearGradientBrush(ClientRectangle, Tema.YanUst, Tema.YanAlt, 90f))
                g.FillRectangle(f, ClientRectangle);

            // Dekoratif daire
            using (SolidBrush f = new SolidBrush(Color.FromArgb(18, 255, 255, 255)))
                g.FillEllipse(f, Width - 120f * olcek, Height - 170f * olcek, 220f * olcek, 220f * olcek);

            // Left margin and top offset shared by the logo, title, steps and footer, all
            // multiplied by the DPI scale.
            float x = 28f * olcek;
            float y = 30f * olcek;
            if (Logo != null)
            {
                // The logo is stretched into a 52-pixel square whatever its own size.
                RectangleF kutu = new RectangleF(x, y, 52f * olcek, 52f * olcek);
                g.DrawImage(Logo, kutu);
            }
            // Font sizes are in points, so unlike the pixel offsets they are not multiplied by the
            // scale.
            using (Font kalin = new Font("Segoe UI", 13f, FontStyle.Bold))
            using (Font ince = new Font("Segoe UI Light", 13f))
            using (Font yari = new Font("Segoe UI Semibold", 13f))
            using (SolidBrush soluk = new SolidBrush(Color.FromArgb(195, 202, 214)))
            using (Font kucuk = new Font("Segoe UI", 9.5f))
            using (SolidBrush beyaz = new SolidBrush(Color.White))
            using (SolidBrush gri = new SolidBrush(Tema.YanSoluk))
            {
                float metinX = x, satir = y + 62f * olcek;
                // The three title words use different fonts, so each word's width is measured with
                // the same typographic format to place the next word 5 scaled pixels after it.
                StringFormat sf = StringFormat.GenericTypographic;
                g.DrawString("Tech", kalin, beyaz, metinX, satir, sf);
                metinX += g.MeasureString("Tech", kalin, PointF.Empty, sf).Width + 5f * olcek;
                g.DrawString("Alışveriş", ince, soluk, metinX, satir, sf);
                metinX += g.MeasureString("Alışveriş", ince, PointF.Empty, sf).Width + 5f * olcek;
                g.DrawString("ERP", yari, beyaz, metinX, satir, sf);
                // Subtitle sits 90 scaled pixels below the top offset, under the title row at 62.
                g.DrawString("Kurulum sihirbazı", kucuk, gri, x, y + 90f * olcek);
            }

            if (Adimlar != null)
            {
                // At 96 DPI step circles are 26 px, starting at 178 px with 46 px between rows.
                float ilkAdimY = 178f * olcek;
                float aralik = 46f * olcek;
                float daire = 26f * olcek;
                using (Font adimFont = new Font("Segoe UI", 10f))
                using (Font adimAktif = new Font("Segoe UI Semibold", 10f, FontStyle.Bold))
                using (Font sayiFont = new Font("Segoe UI Semibold", 9f, FontStyle.Bold))
                {
                    // Steps before Adim are completed, the one at Adim is current and the rest are
                    // pending. Example: four steps with Adim 2 draw ticks on steps 1 and 2, a
                    // highlighted 3 and an outlined 4; an Adim at or past the length marks every
                    // step done.
                    for (int i = 0; i < Adimlar.Length; i++)
                    {
                        float sy = ilkAdimY + i * aralik;
                        RectangleF kutu = new RectangleF(x, sy, daire, daire);
                        // Each step except the last gets a connector line down to the next circle,
                        // with a 3-scaled-pixel gap at each end, green once that step is done.
                        if (i < Adimlar.Length - 1)
                            using (Pen cizgi = new Pen(i < adim ? Tema.Tamam : Color.FromArgb(60, 255, 255, 255), 2f * olcek))
                                g.DrawLine(cizgi, x + daire / 2f, sy + daire + 3f * olcek, x + daire / 2f, sy + aralik - 3f * olcek);

                        if (i < adim)
                        {
                            using (SolidBrush f = new SolidBrush(Tema.Tamam))
                                g.FillEllipse(f, kutu);
                            using (Pen ok = new Pen(Color.White, 2.2f * olcek))
                            {
                                ok.StartCap = LineCap.Round; ok.EndCap = LineCap.Round; ok.LineJoin = LineJoin.Round;
                                // Tick points are fractions of the circle size, so the check mark
                                // scales with it.
                                g.DrawLines(ok, new[] {
                                    new PointF(kutu.X + daire * 0.28f, kutu.Y + daire * 0.52f),
                                    new PointF(kutu.X + daire * 0.44f, kutu.Y + daire * 0.68f),
                                    new PointF(kutu.X + daire * 0.73f, kutu.Y + daire * 0.36f) });
                            }
                        }
                        else if (i == adim)
                        {
                            // Current step: a translucent accent halo 4 scaled pixels larger on
                            // each side, then a white disc with the number in accent color.
                            using (SolidBrush f = new SolidBrush(Color.FromArgb(70, 47, 111, 237)))
                                g.FillEllipse(f, RectangleF.Inflate(kutu, 4 * olcek, 4 * olcek));
                            using (SolidBrush f = new SolidBrush(Color.White))
                                g.FillEllipse(f, kutu);
                            TextRenderer.DrawText(g, (i + 1).ToString(), sayiFont, Rectangle.Round(kutu),
                                Tema.Vurgu, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                        }
                        else
                        {
                            // Pending step: a translucent white ring with a muted number.
                            using (Pen halka = new Pen(Color.FromArgb(110, 255, 255, 255), 1.5f * olcek))
                                g.DrawEllipse(halka, kutu);
                            TextRenderer.DrawText(g, (i + 1).ToString(), sayiFont, Rectangle.Round(kutu),
                                Tema.YanSoluk, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                        }

                        // Label color is white for the current step, light gray for completed and
                        // muted for pending; the current label also uses the bold font.
                        Color metinRenk = i == adim ? Color.White : (i < adim ? Color.FromArgb(203, 213, 225) : Tema.YanSoluk);
                        // The label box starts 14 scaled pixels right of the circle and is 8
                        // taller than it so text centers on the circle; long labels end with an
                        // ellipsis.
                        Rectangle metinKutu = Rectangle.Round(new RectangleF(x + daire + 14 * olcek, sy - 4 * olcek,
                            Width - x - daire - 20 * olcek, daire + 8 * olcek));
                        TextRenderer.DrawText(g, Adimlar[i], i == adim ? adimAktif : adimFont, metinKutu,
                            metinRenk, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                    }
                }
            }

            if (!string.IsNullOrEmpty(AltBilgi))
                using (Font f = new Font("Segoe UI", 8.5f))
                {
                    // Footer fills a 48-pixel box ending 16 scaled pixels above the bottom,
                    // bottom-aligned and wrapped on words.
                    Rectangle metinKutu = Rectangle.Round(new RectangleF(x, Height - 64 * olcek,
                        Width - x - 12 * olcek, 48 * olcek));
                    TextRenderer.DrawText(g, AltBilgi, f, metinKutu, Tema.YanSoluk,
                        TextFormatFlags.Bottom | TextFormatFlags.WordBreak);
                }
        }
    }

    /// <summary>
    /// Success badge drawn as a pale green disc, an inner green disc and a white check mark, all
    /// sized from the control's shorter side.
    /// </summary>
    internal sealed class OnayIsareti : Control
    {
        public OnayIsareti()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Parent != null ? Parent.BackColor : Tema.Arka);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Diameter is the shorter side minus 2, leaving a 1-pixel margin; a 64×48 control
            // gives 46.
            float b = Math.Min(Width, Height) - 2;
            RectangleF r = new RectangleF(1, 1, b, b);
            using (SolidBrush f = new SolidBrush(Color.FromArgb(209, 250, 229)))
                g.FillEllipse(f, r);
            // The inner disc is inset by 13% of the diameter on each side and the check stroke is
            // 8% wide, so a diameter of 46 gives about a 6 px inset and a 3.7 px pen.
            RectangleF ic = RectangleF.Inflate(r, -b * 0.13f, -b * 0.13f);
            using (SolidBrush f = new SolidBrush(Tema.Tamam))
                g.FillEllipse(f, ic);
            using (Pen pen = new Pen(Color.White, b * 0.08f))
            {
                pen.StartCap = LineCap.Round; pen.EndCap = LineCap.Round; pen.LineJoin = LineJoin.Round;
                // Check points are fractions of the diameter, so the mark keeps its shape at any
                // size.
                g.DrawLines(pen, new[] {
                    new PointF(r.X + b * 0.32f, r.Y + b * 0.52f),
                    new PointF(r.X + b * 0.45f, r.Y + b * 0.65f),
                    new PointF(r.X + b * 0.7f, r.Y + b * 0.38f) });
            }
        }
    }
}
