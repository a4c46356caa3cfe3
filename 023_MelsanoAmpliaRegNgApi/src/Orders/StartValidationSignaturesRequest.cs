/*
 * Request to start validation signatures, carrying the agent certificate bytes.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartValidationSignaturesRequest
    {
        public byte[] AgentCertificate { get; set; }
    }
}
