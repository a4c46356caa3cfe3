using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.NotaryRecords
{
    /// <summary>
    /// Ids of the files the client will sign.
    /// </summary>
    public class NotaryRecordClientSignatureRequest
    {
        /// <summary>
        /// "Are you ready to sign" is done. Now, move to actual signature.
        /// </summary>
        public List<Guid> FilesIds { get; set; }
    }
}
