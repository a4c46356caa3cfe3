/*
 * Document download variants, numbered 0 (Original) through 6 (SignaturesManifest), matching
 * DocumentTicketType member for member.
 */
namespace Melsano.Signer.Api
{
    public enum DocumentDownloadTypes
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
