using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using System.Collections.Generic;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// A file upload plus where and how the signature, initials and stamp are placed.
    /// </summary>
    public class SignatureFileModel : FileUploadModel, ISignaturePositionRequest
    {
        public SignatureFileModel() { }

        /// <summary>
        /// Copies Id, Name and ContentType only; every position and image starts out null.
        /// </summary>
        public SignatureFileModel(UploadModel upload) : base(upload) { }

        public DocumentMarkPositionModel SignaturePosition { get; set; }

        /// <summary>
        /// Must only be used if the displayed mark changes in different pages.
        /// If the mark is always in the same position every page, use the SignaturePosition instead.
        /// </summary>
        public List<DocumentMarkPositionModel> SignaturePositions { get; set; }

        public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }

        public DocumentMarkPositionModel AuthenticationStampPosition { get; set; }

        public ImageUploadModel InitialsImage { get; set; }

        public SignatureImageUploadModel SignatureImage { get; set; }
    }
}
