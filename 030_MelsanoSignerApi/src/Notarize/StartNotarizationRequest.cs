/*
 * Request naming a file upload, a signer document, an owner subject and the signature field names
 * to process.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Notarize
{
    public class StartNotarizationRequest
    {
        public Guid FileUploadId { get; set; }
        public Guid SignerDocumentId { get; set; }
        public string OwnerSubject { get; set; }
        public List<string> SignatureFieldNames { get; set; }
    }
}
