/*
 * Signature image settings as returned: visual representation, middle alignment and signer
 * customization flags, with the image given as a URL string.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationSignatureImageSettingsModel
    {
        public bool VisualRepresentationEnabled { get; set; }
        public string SignatureImageUrl { get; set; }
        public bool AlignTextOnMiddle { get; set; }
        public bool AllowSignerCustomization { get; set; }
    }
}
