/*
 * Contract for batch arguments that exposes all document ids, the ids to process for a given
 * count, and a way to offset the documents.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes
{
    public interface IDocumentBatchArguments
    {
        List<Guid> GetDocumentIds();

        List<Guid> GetDocumentIdsToProcess(int countDocs);

        void OffsetDocuments(int offset);
    }
}
