/*
 * Holds the document ids for a restoration batch and a moving offset, so the ids can be processed
 * in slices across calls.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes;

public class RestorationBatchArguments : IDocumentBatchArguments
{
    public DocumentRestorationTypes Type { get; set; }

    public List<Guid> DocumentIds {get;set;}

    public bool RemoveExpirationDate { get; set; }

    public int Offset { get; set; }

    public List<Guid> GetDocumentIds()
    {
      return DocumentIds ?? new List<Guid>();
    }

    public List<Guid> GetDocumentIdsToProcess(int countDocs)
    {
      var docsIds = GetDocumentIds();

      // For example, with 10 ids, offset 8 and countDocs 5, the count is min(5, 2) = 2, so ids 8
      // and 9 are returned.
      var totalCurrentMquery = Math.Min(countDocs, docsIds.Count - Offset);
      return docsIds.GetRange(Offset, totalCurrentMquery);
    }

    public void OffsetDocuments(int offset)
    {
      // The offset grows by whatever amount the caller passes.
      Offset += offset;
    }
}
