namespace Melsano.Amplia.Client.CertificateManagement
{
    /// <summary>
    /// The secret that unlocks a managed certificate: its PIN or, when the PIN is lost or locked,
    /// its PUK. Exactly one of them is set.
    /// </summary>
    public class PinOrPuk
    {
        public string Pin { get; }
        public string Puk { get; }

        private PinOrPuk(string pin, string puk)
        {
            Pin = pin;
            Puk = puk;
        }

        public static PinOrPuk FromPin(string pin) => new PinOrPuk(pin, null);

        public static PinOrPuk FromPuk(string puk) => new PinOrPuk(null, puk);
    }
}
