/*
 * Ticket kinds with the same names and order as DocumentDownloadTypes, so their numeric values
 * match.
 */
namespace Melsano.Signer.Api
{
    public enum DocumentTicketType
    {
        Original,
        PrinterFriendlyVersion,
        Signatures,
        OriginalWithMarks,
        SigningTags,
        SignatureMarks,
        SignaturesManifest
    }
}
