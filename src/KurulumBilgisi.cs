namespace JalnoVel
{
    /// <summary>Kurulum doğrulamasına esas alınan gömülü uygulama değerleri.</summary>
    internal static class KurulumBilgisi
    {
        /// <summary>
        /// Passed to KurulumMotoru.Kur; must change together with the embedded program.
        /// </summary>
        public const string UygulamaSha256 = "362A14B22FB5D66A28B73C2BF504B0CCB60B70EC4FC90D0471AF1745EDC8F8E6";
        public const string UygulamaSurumu = "1.0.20261209.15054";
    }
}
