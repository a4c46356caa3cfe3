/*
 * Carries one certificate as a raw byte array, with nothing else.
 */
namespace Melsano.WebPki.MobileSdk.Models
{
	public class PostPendingSignatureCertificateRequest
	{
		public byte[] Certificate { get; set; }
	}
}
