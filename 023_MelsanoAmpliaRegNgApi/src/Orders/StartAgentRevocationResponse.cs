/*
 * Agent revocation start result: the session State and the file to be signed.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartAgentRevocationResponse
    {
        public string State { get; set; }
        public FileToSign FileToSign { get; set; }
    }
}
