/*
 * Carries the new agent certificate as raw bytes.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class UpdateRegistrationAgentCertificateRequest
    {
        public byte[] Certificate { get; set; }
    }
}
