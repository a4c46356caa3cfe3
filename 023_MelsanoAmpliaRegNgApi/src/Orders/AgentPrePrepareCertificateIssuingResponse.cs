/*
 * Response holding only a State string, the same kind of value the prepare request requires.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AgentPrePrepareCertificateIssuingResponse
	{
		public string State { get; set; }
	}
}
