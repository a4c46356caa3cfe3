using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.SignatureImage
{
    /// <summary>
    /// Stored signature image settings. The picture is not inlined; it is fetched through
    /// ImageTicket. A null SubscriptionId means the shared subscription rather than none. With
    /// AllowSignerCustomization false, signers always get the default image.
    /// </summary>
    public class SignatureImageModel
    {
        /// <summary>
        /// Name of the signature image.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Ticket for fetching the signature image image.
        /// </summary>
        public TicketModel ImageTicket { get; set; }

        /// <summary>
        /// If the text will be aligned on the middle of the signature area or at the bottom.
        /// Default is <c>false</c> (aligned at the bottom).
        /// </summary>
        /// <example><c>false</c></example>
        public bool AlignTextOnMiddle { get; set; }

        /// <summary>
        /// Indicates if the image should display certificate information.
        /// Default is `false`.
        /// </summary>
        /// <example>
        /// This option is disabled by default because including signer details
        /// can be misleading, as the signer is recorded within the document.
        /// </example>
        public bool ShowSignerInformation { get; set; }

        /// <summary>
        /// Optional subscription ID. Null indicates the "shared subscription".
        /// </summary>
        public Guid? SubscriptionId { get; set; }

        /// <summary>
        /// Indicates if the signer can customize the signature image.
        /// If <c>false</c>, the signature will always use the default one.
        /// </summary>
        public bool AllowSignerCustomization { get; set; }
    }

    /// <summary>
    /// Requests a signature image ticket by certificate. The thumbprint is required but has no
    /// format check. Its example is 40 hex characters, the size of a SHA-1 thumbprint.
    /// </summary>
    public class SignatureImageTicketRequest
    {
        /// <summary>
        /// The thumbprint of the certificate used to get the signature image.
        /// </summary>
        /// <example>27C6898260FD52B7956395F6E5BA79DC3B3C20C1</example>
        [Required]
        public string CertificateThumbprint { get; set; }
    }

    /// <summary>
    /// Adds a required flow action ticket, so both it and the inherited thumbprint must be sent.
    /// </summary>
    public class SignatureImageTicketFromFlowActionTicketRequest : SignatureImageTicketRequest
    {
        /// <summary>
        /// The flow action ticket for customizing the signature process.
        /// </summary>
        /// <example>b305f1f7d43f.notedqnH1mNsloEJMu4CMo7XKlhGeDp6LrQW...</example>
        [Required]
        public string FlowActionTicket { get; set; }
    }

    /// <summary>
    /// Not derived from SignatureImageTicketRequest, so no thumbprint is needed. The ticket is
    /// required and FlowActionId is optional.
    /// </summary>
    public class UserSignatureImageTicketFromFlowActionTicketRequest
    {
        /// <summary>
        /// The flow action ticket for customizing the signature process.
        /// </summary>
        /// <example>b305f1f7d43f.notedqnH1mNsloEJMu4CMo7XKlhGeDp6LrQW...</example>
        [Required]
        public string FlowActionTicket { get; set; }

        /// <summary>
        /// The ID of the flow action for customizing the signature process.
        /// </summary>
        /// <example><c>b4c3e2e7-5c4b-4c3e-9c4b-5c4b3e2e7c4b</c></example>
        public Guid? FlowActionId { get; set; }
    }

    /// <summary>
    /// Update payload that points at an already stored image through ImageStorageId and MimeType
    /// instead of carrying the bytes. It has no SubscriptionId or AllowSignerCustomization, so this
    /// model cannot change those.
    /// </summary>
    public class SignatureImageUpdateRequest
    {
        /// <summary>
        /// Name of the signature image.
        /// The name of the signature image is required.
        /// </summary>
        /// <example><c>Signature 9887</c> </example>
        public string Name { get; set; }

        /// <summary>
        /// Image storage identifier.
        /// </summary>
        /// <example>962dadf3d41d.ff2f30b4-5557-4b71-97d2-4ad8660b8b2e</example>
        public string ImageStorageId { get; set; }

        /// <summary>
        /// Content-Type of the image. e.g.: "image/png", "image/jpeg", "image/bmp".
        /// </summary>
        /// <example>image/png</example>
        public string MimeType { get; set; }

        /// <summary>
        /// If the text will be aligned on the middle of the signature area or at the bottom.
        /// Default is <c>false</c> (aligned at the bottom).
        /// </summary>
        /// <example><c>false</c></example>
        public bool AlignTextOnMiddle { get; set; }

        /// <summary>
        /// Indicates if the image should display certificate information.
        /// Default is `false`.
        /// </summary>
        /// <example>
        /// This option is disabled by default because including signer details
        /// can be misleading, as the signer is recorded within the document.
        /// </example>
        public bool ShowSignerInformation { get; set; }
    }
}
