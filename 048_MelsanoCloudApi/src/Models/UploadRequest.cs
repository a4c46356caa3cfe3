/*
 * Upload request holding the file contents as a raw byte array.
 */
namespace Melsano.Cloud.Api.Models
{
	public class UploadRequest
	{
		public byte[] File { get; set; }
	}
}
