namespace JalnoVel
{
    /// <summary>Kurulum doğrulamasına esas alınan gömülü uygulama değerleri.</summary>
    internal static class KurulumBilgisi
    {
        /// <summary>
        /// Passed to KurulumMotoru.Kur; must change together with the embedded program.
        /// </summary>
        public const string UygulamaSha256 = "A2172977EF4066E2A7739A76C0F01FF1B5F368ED962CA203BE521F4A96156D3C";
        public const string UygulamaSurumu = "1.0.20261209.15054";
    }
}
