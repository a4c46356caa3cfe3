using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Authentications
{
	/// <summary>
	/// Second version of the certificate login: start gives a token and the data to sign, which
	/// is finalized or sent back signed.
	/// </summary>
	public class AuthenticationsPostRequest
	{
		public Guid SecurityContextId { get; set; }
		public bool? IgnoreRevocationStatusUnknown { get; set; }
	}

	public class AuthenticationsPostResponse
	{
		public string Token { get; set; }
		public byte[] ToSignData { get; set; }
		public byte[] ToSignHash { get; set; }
		public string DigestAlgorithmOid { get; set; }
	}

	public class AuthenticationsPostSignedBytesRequest
	{
		[Required]
		public byte[] Certificate { get; set; }
		[Required]
		public byte[] Signature { get; set; }
	}

	public class AuthenticationsPostSignedBytesResponse
	{
		public CertificateModel Certificate { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
	}
}
