/*
 * Request to start confirmation signatures, carrying the agent certificate bytes.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartConfirmationSignaturesRequest
    {
        public byte[] AgentCertificate { get; set; }
    }
}
