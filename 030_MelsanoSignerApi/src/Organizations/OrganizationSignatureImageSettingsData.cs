/*
 * Signature image input: the same flags as the output model, with the image supplied as an
 * UploadModel.
 */
namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationSignatureImageSettingsData
    {
        public bool VisualRepresentationEnabled { get; set; }
        public UploadModel Image { get; set; }
        public bool AlignTextOnMiddle { get; set; }
        public bool AllowSignerCustomization { get; set; }
    }
}
