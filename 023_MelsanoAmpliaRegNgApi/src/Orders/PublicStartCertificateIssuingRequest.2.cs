using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for certificate self service issuing start
	/// </summary>
	public class PublicStartCertificateIssuingRequest : StartCertificateIssuingRequest
	{
		/// <summary>
		/// State parameter retrieved from the "prepare issuing" method
		/// </summary>
		[Required]
		public string State { get; set; }
	}
}
