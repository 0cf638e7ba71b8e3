// Stand-in for ImageOrganizer.exe, the program that the setup wizard installs. That program is not
// part of this project; this small window only shows that the installed file starts, and from where.
// Rebuild with the command in README.md, then set KurulumBilgisi.UygulamaSha256 to the new file's SHA256.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalnoVel
{
    internal static class ImageOrganizer
    {
        [STAThread]
        static void Main()
        {
            Form pencere = new Form();
            pencere.Text = "ImageOrganizer (stand-in)";
            pencere.ClientSize = new Size(520, 120);
            Label etiket = new Label();
            etiket.Dock = DockStyle.Fill;
            etiket.Padding = new Padding(12);
            etiket.Text = "Stand-in for the installed program ImageOrganizer.exe.\r\n\r\nRunning from: " + Application.ExecutablePath;
            pencere.Controls.Add(etiket);
            Application.Run(pencere);
        }
    }
}
