/*
 * DocumentIds starts as an empty list, so omitting it gives no ids rather than null.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public class ResumeDocumentBatchRequest
    {
        public bool RemovePassedExpirationDates { get; set; }
        public List<Guid> DocumentIds { get; set; } = new List<Guid>();
    }
}
