using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Api.DocumentMark;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Signs one flow action as a known user. Unlike the public variant, FlowActionId here is a
    /// non-nullable Guid.
    /// </summary>
    public class ElectronicSignatureRequest: BaseElectronicSignatureRequest
    {
        [Required]
        /// <summary>
        /// The flow action id associated with the signature request.
        /// </summary>
        public Guid FlowActionId { get; set; }
    }

    /// <summary>
    /// Signs without a FlowActionId. Notifications are opt-in here: SendNotifications defaults to
    /// false, the reverse of DisableNotifications in the public request.
    /// </summary>
    public class BatchElectronicSignatureRequest: BaseElectronicSignatureRequest
    {
        public bool SendNotifications { get; set; }

        /// <summary>
        /// Optional identifier for multi-signer flows, uniquely identifies an action performed on a document.
        /// </summary>
        public string Ticket { get; set; }
    }

    /// <summary>
    /// Ticket is required here, while FlowActionId and UserId are optional; a null UserId makes the
    /// signer anonymous.
    /// </summary>
    public class PublicElectronicSignatureRequest: BaseElectronicSignatureRequest
    {
        /// <summary>
        /// The id of the user in the public signature process.
        /// This information should not be sent in case of anonymous user.
        /// In this case the system will create a new user with the information provided in the signature evidences.
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// Identifier that uniquely identifies an action performed on a document.
        /// </summary>
        [Required]
        public string Ticket { get; set; }

        /// <summary>
        /// If true, no email notifications will be sent to the document owner or author.
        /// </summary>
        public bool DisableNotifications { get; set; }
        /// <summary>
        /// The flow action id associated with the signature request.
        /// </summary>
        public Guid? FlowActionId { get; set; }
    }

    /// <summary>
    /// Fields common to every electronic signature request. Each code property belongs to one
    /// authentication method, so a request usually carries only the ones its flow needs.
    /// UserTimeZoneOffset is in minutes: a three-hour offset is 180 in magnitude. It implements the
    /// same position and consent interfaces as the TSP requests.
    /// </summary>
    public abstract class BaseElectronicSignatureRequest : ISignaturePositionRequest, IClickwrapConsentRequest
    {
        /// <summary>
        /// The signature position overrides the previous configuration.
        /// </summary>
        public DocumentMarkPositionModel SignaturePosition { get; set; }
        
        /// <summary>
        /// The alignment of the signature in the document.
        /// </summary>
        public List<DocumentMarkPositionModel> SignaturePositions { get; set; }
        
        /// <summary>
        /// The alignment of the signature initials in the document. This is used to define the position of the initials image in the user's signature image.
        /// </summary>
        public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
        /// <summary>
        /// The signature image. If not provided, the user's default signature image will be used.
        /// </summary>
        public SignatureImageUploadModel SignatureImage { get; set; }

        /// <summary>
        /// The initials image.
        /// </summary>
        public ImageUploadModel InitialsImage { get; set; }

        /// <summary>
        /// Security code validation method for SMS authentication. 
        /// Required for SMS authentication.
        /// </summary>
        public string SmsCode { get; set; }

        /// <summary>
        /// Security code validation method for Whatsapp authentication. 
        /// Required for WhatsApp authentication.
        /// </summary>
        public string WhatsappCode { get; set; }
        /// <summary>
        /// Security code validation method for OTP authentication. 
        /// Required for OTP authentication.
        /// </summary>
        public string OtpCode { get; set; }

        /// <summary>
        /// Security code validation method for e-mail authentication. 
        /// Required for e-mail authentication.
        /// </summary>
        public string EmailCode { get; set; }

        /// <summary>
        /// Signature time zone offset in minutes, used to display the correct time on the signature
        /// </summary>
        public int? UserTimeZoneOffset { get; set; }

        /// <summary>
        /// Evidences about the signer and his signing environment
        /// </summary>
        public SignatureEvidencesFromClientModel Evidences { get; set; }

        /// <summary>
        /// Represents the user's explicit consent to sign, showing the current terms of use.
        /// This object ensures it is clear which version of the terms the user is agreeing to,
        /// and registers their acceptance by including the document's key.
        /// Providing consent is optional but highly recommended for consent transparency and validation purposes.
        /// </summary>
        public ClickwrapConsentModel Consent { get; set; }
        public Guid? AuthenticationId { get; set; }
        public Guid? SelfieSessionId { get; set; }
    }
}
