/*
 * Wraps a certificate's raw bytes in a single byte-array property.
 */
namespace Melsano.TelreTo.Api
{
	public class CertificateData
	{
		public byte[] Content { get; set; }
	}
}
