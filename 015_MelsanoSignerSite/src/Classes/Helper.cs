/*
 * Declares two contracts: a factory that creates Pki timestamp requesters, and batch arguments
 * that page through document ids by count and offset.
 */
namespace Melsano.Signer.Site.Classes;

public interface ITimestampRequesterFactory
{
    Pki.ITimestampRequester Create();
}

public interface IDocumentBatchArguments
{
    List<Guid> GetDocumentIds();
    List<Guid> GetDocumentIdsToProcess(int countDocs);
    void OffsetDocuments(int offset);
}
