/*
 * Request uploading a new certificate file for the agent.
 */
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class UpdateRegistrationAgentCertificateRequest
	{
		public UploadModel File { get; set; }
	}
}
