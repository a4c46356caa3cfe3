/*
 * Lists the document download kinds, each pinned to an explicit numeric value.
 */
namespace Melsano.Signer.Site
{
    public enum DocumentDownloadTypes
    {
        Original = 0,
        PrintVersion = 1,
        Signatures = 2,
        OriginalWithMarks = 3,
        SigningTags = 4,
        SignatureMarks = 5,
    }
}
