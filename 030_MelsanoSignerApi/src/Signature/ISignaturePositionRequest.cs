/*
 * Contract for requests that place signature and initials marks on a document as lists of
 * positions and carry the images stamped there. SignaturePosition is the obsolete single-position
 * form.
 */
using System.Collections.Generic;
using Melsano.Signer.Api.DocumentMark;

namespace Melsano.Signer.Api.Signature
{
    public interface ISignaturePositionRequest
    {
        [System.Obsolete("Use SignaturePositions instead")]
        DocumentMarkPositionModel SignaturePosition { get; set; }
        List<DocumentMarkPositionModel> SignaturePositions { get; set; }
        List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
        SignatureImageUploadModel SignatureImage { get; set; }
        ImageUploadModel InitialsImage { get; set; }
    }
}
