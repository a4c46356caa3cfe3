using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.TrustServiceProviders
{
    /// <summary>
    /// Fields shared by every TSP signing request; each subclass adds how the provider session is
    /// reached: authorization code and state, a session id, or an active session id with its key.
    /// It implements ISignaturePositionRequest and IClickwrapConsentRequest, as the electronic
    /// signature requests do, so position and consent handling can take either kind. DocumentId and
    /// Ticket are optional, but FlowActionId is a non-nullable Guid and has no null state.
    /// UserTimeZoneOffset is in minutes: a three-hour offset is 180 in magnitude.
    /// </summary>
    public class BaseTrustServiceProviderSignRequest : ISignaturePositionRequest, IClickwrapConsentRequest
    {
        /// <summary>The document identifier associated with the signature request.</summary>
        public System.Guid? DocumentId { get; set; }

        /// <summary>Optional identifier for multi-signer flows, uniquely identifies an action performed on a document.</summary>
        public string Ticket { get; set; }

        /// <summary>Optional unique code representing the secure hash of the document. Required when the flow uses a Security Context with Protect Document if enabled, or when a deprecated document key is provided.</summary>
        public string Key { get; set; }
        /// <summary>The flow action identifier associated with the signature request.</summary>
        public System.Guid FlowActionId { get; set; }

        /// <summary>The signature position overrides the previous configuration.</summary>
        public DocumentMarkPositionModel SignaturePosition { get; set; }

        /// <summary>The alignment of the signature in the document.</summary>
        public List<DocumentMarkPositionModel> SignaturePositions { get; set; }

        /// <summary>The alignment of the signature initials in the document. This is used to define the position of the initials image in the user's signature image.</summary>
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
        /// Signature time zone offset in minutes, used to display the correct time on the signature.
        /// If not provided, it will be calculated from the client url.
        /// If the client url is not provided, the time zone will be UTC (zero).
        /// </summary>
        public int? UserTimeZoneOffset { get; set; }

        /// <summary>
        /// The unique name of the provider chosen by the user to sign the contract.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Evidences about the signer and their environment.
        /// </summary>
        public SignatureEvidencesFromClientModel Evidences { get; set; }

        /// <summary>
        /// Represents the user's explicit consent to sign, showing the current terms of use.
        /// This object ensures it is clear which version of the terms the user is agreeing to,
        /// and registers their acceptance by including the document's key.
        /// Providing consent is optional but highly recommended for consent transparency and validation purposes.
        /// </summary>
        public ClickwrapConsentModel Consent { get; set; }
    }
}
