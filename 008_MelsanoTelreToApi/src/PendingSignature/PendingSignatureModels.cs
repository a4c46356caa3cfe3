namespace Melsano.TelreTo.Api.PendingSignature
{
	/// <summary>
	/// A signature started on the server and signed on another device: the hash to sign, its
	/// digest algorithm and the certificate to sign with.
	/// </summary>
	public class GetPendingSignatureResponse
	{
		public byte[] ToSignHash { get; set; }
		public string DigestAlgorithmOid { get; set; }
		public string CertificateThumbprint { get; set; }
	}

	public class PostPendingSignatureCertificateRequest
	{
		public byte[] Certificate { get; set; }
	}

	public class PostPendingSignatureCertificateResponse
	{
		public byte[] ToSignHash { get; set; }
		public string DigestAlgorithmOid { get; set; }
	}

	public class PostPendingSignatureRequest
	{
		public byte[] Signature { get; set; }
	}
}
