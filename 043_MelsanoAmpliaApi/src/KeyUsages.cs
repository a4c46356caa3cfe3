/*
 * Key usages numbered 0–8 in sequence; OR-ing two gives another member, not both.
 */
namespace Melsano.Amplia.Api
{
    public enum KeyUsages
    {
        CrlSign = 0,
        DataEncipherment = 1,
        DecipherOnly = 2,
        DigitalSignature = 3,
        EncipherOnly = 4,
        KeyAgreement = 5,
        KeyCertSign = 6,
        KeyEncipherment = 7,
        NonRepudiation = 8,
    }
}
