using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Authentication
{
	/// <summary>
	/// First version of the certificate login: GET gives a nonce, POST sends it back signed.
	/// </summary>
	public class AuthenticationGetResponse
	{
		public byte[] Nonce { get; set; }
	}

	public class AuthenticationPostRequest
	{
		[Required]
		public byte[] Nonce { get; set; }
		[Required]
		public byte[] Certificate { get; set; }
		[Required]
		public byte[] Signature { get; set; }
		public Guid SecurityContextId { get; set; }
		public bool? IgnoreRevocationStatusUnknown { get; set; }
	}

	public class AuthenticationPostResponse
	{
		public CertificateModel Certificate { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
	}
}
