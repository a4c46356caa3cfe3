/*
 * Request bodies for electronic signatures. The abstract base holds what every variant shares:
 * signature and initials positions and images, SmsCode, WhatsappCode, OtpCode or EmailCode, client
 * evidences and the time-zone offset. ElectronicSignatureRequest targets a FlowActionId and
 * PublicElectronicSignatureRequest a Ticket, while BatchElectronicSignatureRequest has no target
 * field.
 */
using Melsano.Signer.Api.DocumentMark;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class ElectronicSignatureRequest : BaseElectronicSignatureRequest {
        [Required]
        public Guid FlowActionId { get; set; }
    }

    public class BatchElectronicSignatureRequest : BaseElectronicSignatureRequest {
        /// <summary>
        /// Batch notifications are opt-in, since SendNotifications defaults to false. The public
        /// variant's DisableNotifications flag works in the opposite sense.
        /// </summary>
        public bool SendNotifications { get; set; }
    }

    public class PublicElectronicSignatureRequest : BaseElectronicSignatureRequest {
        [Required]
        public string Ticket { get; set; }
        public bool DisableNotifications { get; set; }
    }

    public abstract class BaseElectronicSignatureRequest : ISignaturePositionRequest {
        /// <summary>
        /// The single SignaturePosition sits beside the SignaturePositions list; both may be null
        /// and neither carries a validation attribute.
        /// </summary>
        public DocumentMarkPositionModel SignaturePosition { get; set; }
        public List<DocumentMarkPositionModel> SignaturePositions { get; set; }
        public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
        public SignatureImageUploadModel SignatureImage { get; set; }
        public ImageUploadModel InitialsImage { get; set; }
        public string SmsCode { get; set; }
        public string WhatsappCode { get; set; }
        public string OtpCode { get; set; }
        public string EmailCode { get; set; }
        public SignatureEvidencesFromClientModel Evidences { get; set; }
        public int? UserTimeZoneOffset { get; set; }
    }
}
