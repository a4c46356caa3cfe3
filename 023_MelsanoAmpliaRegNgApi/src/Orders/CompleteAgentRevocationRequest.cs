/*
 * Agent revocation completion: a State string plus raw signature bytes, with no validation
 * attributes.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteAgentRevocationRequest
	{
		public string State { get; set; }
		public byte[] Signature { get; set; }
	}
}
