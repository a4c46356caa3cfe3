/*
 * Summary of stored bytes: id, size as a long, and a digest string.
 */
namespace Melsano.Signer.Api.Uploads
{
    public class UploadBytesModel
    {
        public string Id { get; set; }

        public long Size { get; set; }

        public string Digest { get; set; }
    }
}
