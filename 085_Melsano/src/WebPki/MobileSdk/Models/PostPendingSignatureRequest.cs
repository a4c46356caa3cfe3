/*
 * Carries one signature as a raw byte array, with nothing else.
 */
namespace Melsano.WebPki.MobileSdk.Models
{
	public class PostPendingSignatureRequest
	{
		public byte[] Signature { get; set; }
	}
}
