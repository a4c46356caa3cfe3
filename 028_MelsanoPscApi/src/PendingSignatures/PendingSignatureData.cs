/*
 * Creates a pending signature, extending CertificateNotificationData with required localized
 * introduction and success texts and the hash to sign, plus optional details card rows and a
 * document. Required checks the hash only for null, so an empty array passes.
 */
using Melsano.Psc.Api.CertificateNotifications;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.PendingSignatures
{
    public class PendingSignatureData : CertificateNotificationData
    {
        [Required]
        public LocalizedString IntroductionText { get; set; }
        [Required]
        public LocalizedString SuccessMessage { get; set; }

        [Required]
        public byte[] HashToBeSigned { get; set; }

        public List<DetailsCardItem> DetailsCard { get; set; }

        public PendingSignatureDocumentData Document { get; set; }
    }
}
