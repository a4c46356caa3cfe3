/*
 * Per-call settings for preparing a signature: an optional document key, security context and
 * signature type, plus separate option objects for CMS, PDF and XML signatures.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using System;

namespace Melsano.TelreTo.Client
{
    public class PrepareSignatureOptions
    {
        public string DocumentKey { get; set; } = null;
        public Guid? SecurityContextId { get; set; }
        public SignatureTypes? SignatureType { get; set; }

        public CmsSignatureOptions CmsSignatureOptions { get; set; }
        public PdfSignatureOptions PdfSignatureOptions { get; set; }
        public XmlSignatureOptions XmlSignatureOptions { get; set; }
    }
}
