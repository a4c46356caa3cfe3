using System;
using System.Collections.Generic;

namespace Melsano.Psc.Api.PendingSignatures
{
    /// <summary>
    /// Represents a notification to attempt to admin sign a document
    /// </summary>
    public class PendingSignatureModel
    {
        /// <summary>
        /// Identifies the pending signature, while CertificateId below names the certificate used.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Id of the certificate
        /// </summary>
        public Guid CertificateId { get; set; }

        /// <summary>
        /// Unlike PendingSignatureDocumentData, this carries a download ticket and URI rather than
        /// the document bytes.
        /// </summary>
        public PendingSignatureDocumentModel Document { get; set; }

        /// <summary>
        /// Card to be displayed with prettified details of the signature ceremony
        /// </summary>
        public List<DetailsCardItem> DetailsCard { get; set; }

        /// <summary>
        /// Mobile push notification name
        /// </summary>
        public LocalizedString NotificationName { get; set; }

        /// <summary>
        /// Introduction text that should be displayed before the document
        /// </summary>
        public LocalizedString DisplayIntroductionText { get; set; }

        /// <summary>
        /// Success message that should be displayed when message signing is successful
        /// </summary>
        public LocalizedString DisplaySuccessMessage { get; set; }
    }
}
