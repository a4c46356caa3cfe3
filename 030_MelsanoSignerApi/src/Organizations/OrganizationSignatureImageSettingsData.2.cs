/*
 * Signature image settings for requests, carrying the image as an upload.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationSignatureImageSettingsData
	{
		public bool VisualRepresentationEnabled { get; set; }
		public UploadModel Image { get; set; }
		public bool AlignTextOnMiddle { get; set; }
	}
}
