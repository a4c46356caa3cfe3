/*
 * Image upload with two display flags for the signature mark, both false by default.
 */
namespace Melsano.Signer.Api
{
    public class SignatureImageUploadModel : ImageUploadModel
    {
        public bool ShowSignerInformation { get; set; }

        public bool AlignTextOnMiddle { get; set; }
    }
}
