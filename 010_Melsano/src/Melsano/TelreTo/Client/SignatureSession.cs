/*
 * Wraps a SignatureSessionModel for callers: scalar properties read straight through to the model,
 * while the document list is converted once at construction into SignatureSessionDocument objects
 * bound to the service.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignatureSessions;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Client
{
    public class SignatureSession
    {
        private readonly SignatureSessionModel model;

        public Guid Id => model.Id;
        
        public SignatureSessionStatus Status => model.Status;

        public string ProcessingErrorCode => model.ProcessingErrorCode;

        public string CallbackArgument => model.CallbackArgument;

        public CertificateModel SignerCertificate => model.SignerCertificate;

        public List<SignatureSessionDocument> Documents { get; }

        internal SignatureSession(TelreToService service, SignatureSessionModel model)
        {
            this.model = model;
            // ConvertAll builds a new list, so later changes to model.Documents are not reflected;
            // a null Documents list throws here.
            Documents = model.Documents.ConvertAll(m => new SignatureSessionDocument(service, m));
        }
    }
}
