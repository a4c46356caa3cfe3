/*
 * Client view of one signer of a document, as listed by GetDocumentSignersAsync: the certificate
 * is wrapped in a PKCertificate at construction, while every other property reads live from the
 * SignerModel.
 */
using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Client
{
    public class Signer
    {
        private readonly ITelreToService service;
        private readonly SignerModel model;

        public PKCertificate Certificate { get; }

        public DigestAlgorithmAndValueModel MessageDigest => model.MessageDigest;

        public SignatureAlgorithmAndValueModel Signature => model.Signature;

        public DateTimeOffset? SigningTime => model.SigningTime;

        public DateTimeOffset? CertifiedDateReference => model.CertifiedDateReference;

        public bool IsDocumentTimestamp => model.IsDocumentTimestamp;

        public String SignatureFieldName => model.SignatureFieldName;
        
        public ValidationResultsModel ValidationResults => model.ValidationResults;

        internal Signer(ITelreToService service, SignerModel model)
        {
            this.service = service;
            this.model = model;
            // Built eagerly, so every read of Certificate returns this same PKCertificate
            // instance.
            Certificate = new PKCertificate(this.model.Certificate);
        }
    }
}
