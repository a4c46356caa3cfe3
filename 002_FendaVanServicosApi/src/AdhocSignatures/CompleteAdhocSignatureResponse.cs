/*
 * Extends the signature completion response with the adhoc signature's id, storage location and
 * file name.
 */
using System;

namespace FendaVan.Servicos.Api.AdhocSignatures
{
    public class CompleteAdhocSignatureResponse : CompleteSignatureResponse
    {
        public Guid AdhocSignatureId { get; set; }
        public string Location { get; set; }
        public string FileName { get; set; }
    }
}
