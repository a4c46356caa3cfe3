/*
 * Request for changing holder documents. HolderTypeId must pass RequiredNonDefault, while the
 * lists of files to add, ids to delete and ids to reuse are optional and may be null.
 */
using System;
using System.Collections.Generic;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class UpdateHolderDocumentsRequest
    {
        [RequiredNonDefault]
        public Guid HolderTypeId { get; set; }
        public List<UploadHolderFileRequest> AddedDocuments { get; set; }
        public List<Guid> DeletedDocuments { get; set; }
        public List<Guid> HolderFilesToReuse { get; set; }
    }
}
