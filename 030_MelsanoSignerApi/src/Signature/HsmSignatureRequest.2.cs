/*
 * Request to sign a flow action with the certificate named by CertificateId. It takes the required
 * FlowActionId, an optional HsmPin and a DisableNotifications opt-out. It also has the same
 * position and image fields as the other ISignaturePositionRequest types. The response adds
 * nothing to CompleteSignatureResponse.
 */
using Melsano.Signer.Api.DocumentMark;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class HsmSignatureRequest : ISignaturePositionRequest {
        [Required]
        public Guid FlowActionId { get; set; }
        public DocumentMarkPositionModel SignaturePosition { get; set; }
        public List<DocumentMarkPositionModel> SignaturePositions { get; set; }
        public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
        public SignatureImageUploadModel SignatureImage { get; set; }
        public ImageUploadModel InitialsImage { get; set; }
        public Guid CertificateId { get; set; }
        public string HsmPin { get; set; }
        public bool DisableNotifications { get; set; }
        public int? UserTimeZoneOffset { get; set; }

    }

    public class HsmSignatureResponse : CompleteSignatureResponse { }
}
