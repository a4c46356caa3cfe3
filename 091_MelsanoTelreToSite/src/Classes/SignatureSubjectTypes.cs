/*
 * What a signature covers: a file, a document, a signature or data hashes.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum SignatureSubjectTypes
    {
        File = 1,
        Document = 2,
        Signature = 3,
        DataHashes = 4,
    }
}
