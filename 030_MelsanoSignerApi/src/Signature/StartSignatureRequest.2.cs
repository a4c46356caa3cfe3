/*
 * Shapes for starting a signature. BaseStartSignatureRequest holds the required certificate bytes
 * plus positions, images and the time-zone offset. StartSignatureRequest targets a FlowActionId
 * and PublicStartSignatureRequest a Ticket. StartSignatureResponse returns a Token, a hash and a
 * digest algorithm name.
 */
using Melsano.Signer.Api.DocumentMark;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public abstract class BaseStartSignatureRequest : ISignaturePositionRequest {
        [Required]
        public byte[] Certificate { get; set; }
        public DocumentMarkPositionModel SignaturePosition { get; set; }
        public List<DocumentMarkPositionModel> SignaturePositions { get; set; }
        public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
        public SignatureImageUploadModel SignatureImage { get; set; }
        public ImageUploadModel InitialsImage { get; set; }
        public int? UserTimeZoneOffset { get; set; }
    }

    public class StartSignatureRequest : BaseStartSignatureRequest {
        [Required]
        public Guid FlowActionId { get; set; }
    }

    public class PublicStartSignatureRequest : BaseStartSignatureRequest {
        [Required]
        public string Ticket { get; set; }
    }

    public class StartSignatureResponse : IDocumentProcessingResult {
        /// <summary>
        /// Indicates if the signature was successful
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Token is the value a later CompleteSignatureRequest sends back in its Token field.
        /// ToSignHash is what is signed, using the algorithm named in DigestAlgorithm, to produce
        /// that request's Signature.
        /// </summary>
        public string Token { get; set; }
        public byte[] ToSignHash { get; set; }
        public string DigestAlgorithm { get; set; }

        /// <summary>
        /// Indicates the validations performed during the signature process
        /// </summary>
        public ValidationResultsModel ValidationResults { get; set; }
    }
}
