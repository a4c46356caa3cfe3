/*
 * Online issuance completion: State and agreement signature are required, and the machine fields
 * are free-form with no length limit.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteOnlineIssuanceRequest
	{
		[Required]
		public string State { get; set; }
		[Required]
		public byte[] AgreementSignature { get; set; }
		public string MachineName { get; set; }
		public string MachineUserName { get; set; }
	}
}
