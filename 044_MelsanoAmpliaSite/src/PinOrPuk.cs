/*
 * Carries a PIN and a PUK; each counts as given when not null or empty.
 */
namespace Melsano.Amplia.Site;

public struct PinOrPuk(string pin, string puk)
{
    public string Pin { get; private set; } = pin;
    public bool IsPin => !string.IsNullOrEmpty(Pin);
    public string Puk { get; private set; } = puk;
    public bool IsPuk => !string.IsNullOrEmpty(Puk);
}
