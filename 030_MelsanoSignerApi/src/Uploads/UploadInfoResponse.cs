/*
 * Upload location with its length held as a long.
 */
namespace Melsano.Signer.Api.Uploads
{
    public class UploadInfoResponse
    {
        public string Location { get; set; }

        public long FileLength { get; set; }
    }
}
