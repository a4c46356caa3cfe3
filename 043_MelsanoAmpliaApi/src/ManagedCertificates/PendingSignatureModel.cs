/*
 * Describes a signature the user still has to give: localized name, description, texts and detail
 * rows for display, an optional expiry, the hash to sign and a document as raw bytes.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    public class PendingSignatureModel
    {
        public LocalizedString Name { get; set; }
        public LocalizedString Description { get; set; }
        /// <summary>
        /// Nullable, so a pending signature may carry no expiry.
        /// </summary>
        public DateTimeOffset? ExpirationDate { get; set; }
        public LocalizedString IntroductionText { get; set; }
        public LocalizedString SuccessMessage { get; set; }
        public List<PendingSignatureDetailsFieldModel> Details { get; set; }

        /// <summary>
        /// The hash the user must sign to accept the agreement.
        /// </summary>
        public DigestAlgorithmAndValueModel ToSignHash { get; set; }

        public PendingSignatureDocumentModel Document { get; set; }
    }

    public class PendingSignatureDetailsFieldModel
    {
        public LocalizedString Name { get; set; }
        public LocalizedString Value { get; set; }
    }

    public class PendingSignatureDocumentModel
    {
        public byte[] Content { get; set; }
        /// <summary>
        /// A free string naming Content's format; nothing here checks the two agree.
        /// </summary>
        public string ContentType { get; set; }
    }
}
