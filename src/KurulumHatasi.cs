using System;

namespace JalnoVel
{
    /// <summary>Kurulum hatası. OncekiYerinde, mevcut sürümün dokunulmadan kaldığını belirtir.</summary>
    internal sealed class KurulumHatasi : Exception
    {
        /// <summary>
        /// Defaults to true, so a thrower must set this to false when the existing install was
        /// changed.
        /// </summary>
        public bool OncekiYerinde = true;
        public KurulumHatasi(string message) : base(message) { }
        public KurulumHatasi(string message, Exception inner) : base(message, inner) { }
    }
}
