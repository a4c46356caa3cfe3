namespace Melsano.WebPki.MobileSdk.Models
{
	/// <summary>
	/// Request to sign through TELRETO; the thumbprint is carried as raw bytes here, unlike the
	/// string thumbprint in the other models.
	/// </summary>
	public class SignWithTelreToRequest
	{
		public string Token { get; set; }

		public string TelreToUrl { get; set; }
		public byte[] CertificateThumbprint { get; set; }
	}
}
