/*
 * Mutable input describing one document for a new signature session, passed in the documents list
 * of CreateSignatureSessionAsync; every property is settable and may be left null.
 */
using System;
using System.Collections.Specialized;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;

namespace Melsano.TelreTo.Client
{
    public class SignatureSessionDocumentToSign
    {
        public Guid? Id { get; set; }

        public FileReference File { get; set; }

        public NameValueCollection Metadata { get; set; }

        public string DocumentKey { get; set; }

        public SignatureTypes? SignatureType { get; set; }

        public CmsSignatureOptions CmsSignatureOptions { get; set; }

        public PdfSignatureOptions PdfSignatureOptions { get; set; }
    }
}
