/*
 * Update payload for a signature image that names the image by ImageStorageId and MimeType and
 * carries two layout flags.
 */
namespace Melsano.Signer.Api.SignatureImage {
    public class SignatureImageUpdateRequest {
        public string Name { get; set; }
        public string ImageStorageId { get; set; }
        public string MimeType { get; set; }
        public bool AlignTextOnMiddle { get; set; }
        public bool ShowSignerInformation { get; set; }
    }
}
