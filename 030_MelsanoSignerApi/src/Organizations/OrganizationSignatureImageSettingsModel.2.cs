/*
 * Signature image settings in read form, carrying the image as a URL.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationSignatureImageSettingsModel
	{
		public bool VisualRepresentationEnabled { get; set; }
		public string SignatureImageUrl { get; set; }
		public bool AlignTextOnMiddle { get; set; }
	}
}
