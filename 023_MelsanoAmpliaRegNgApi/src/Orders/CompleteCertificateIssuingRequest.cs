/*
 * Issuing-completion request: State is required, machine name and user name are capped at 15 and
 * 32 characters, and the signature is unchecked.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteCertificateIssuingRequest
	{
		[Required]
		public string State { get; set; }
		public byte[] Signature { get; set; }
		[MaxLength(15)]
		public string MachineName { get; set; }
		[MaxLength(32)]
		public string MachineUserName { get; set; }
	}
}
