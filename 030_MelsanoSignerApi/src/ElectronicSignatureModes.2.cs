/*
 * Two electronic signature modes: Timestamp (0) and SelfSigned (1), with default numbering.
 */
namespace Melsano.Signer.Api
{
    public enum ElectronicSignatureModes
    {
        Timestamp,
        SelfSigned
    }
}
