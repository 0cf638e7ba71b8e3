/*
 * Holds the installer's shared data: the options object is filled by the caller and the form, read
 * by KurulumMotoru, which reports KurulumIlerlemesi values back and returns a KurulumSonucu.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace JalnoVel
{
    internal sealed class KurulumSecenekleri
    {
        public string HedefKlasor;
        public bool Masaustu = true;
        public bool BaslatMenusu = true;
        // Test kancası
        public string KisayolKlasoru;
        public string KayitAnahtari;
        public bool KayitDefteriniAtla;

        public static string VarsayilanHedefKlasor { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Programs\MitalixERP"); } }

        /// <summary>
        /// The executable and backup paths are worked out from HedefKlasor on every read, so it
        /// must be set first.
        /// </summary>
        public string ExeYolu { get { return Path.Combine(this.HedefKlasor, KurulumMotoru.ExeAdi); } }
        public string OncekiExeYolu { get { return Path.Combine(this.HedefKlasor, KurulumMotoru.ExeAdi + ".onceki"); } }

        /// <summary>
        /// Any non-blank shortcut folder switches the installer to test mode.
        /// </summary>
        public bool TestKurulumu { get { return !string.IsNullOrWhiteSpace(this.KisayolKlasoru); } }
    }

    internal sealed class KurulumSonucu
    {
        public bool OncekiSaklandi;   // bu kurulum önceki exe'yi .onceki olarak sakladı mı?
        public bool AyniSurum;        // kurulu sürümle aynı sürüm mü?
        /// <summary>
        /// IkincilAdim adds one message per failed secondary step.
        /// </summary>
        public readonly List<string> Uyarilar = new List<string>();
        public string ExeYolu;
    }

    internal sealed class KurulumIlerlemesi
    {
        public KurulumIlerlemesi(string metin, int yuzde) { this.Metin = metin; this.Yuzde = yuzde; }
        public string Metin { get; private set; }
        public int Yuzde { get; private set; }
    }
}
