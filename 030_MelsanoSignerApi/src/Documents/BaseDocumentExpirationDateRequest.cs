using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Base of the requests that set a document's expiration date.
    /// </summary>
    public class BaseDocumentExpirationDateRequest
    {
        public DateTimeOffset? ExpirationDate { get; set; }
    }
}
