/*
 * Lists the document ids to restore; Ids is null unless the caller supplies it.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentRestoreRequest
    {
        public List<Guid> Ids { get; set; }
    }
}
