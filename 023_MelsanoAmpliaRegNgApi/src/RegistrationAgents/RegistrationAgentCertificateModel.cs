/*
 * Agent certificate view: approval flag, stored file, issuer common name and serial number.
 */
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentCertificateModel
	{
		public bool IsApproved { get; set; }
		public FileModel File { get; set; }

		public string IssuerCommonName { get; set; }

		public string SerialNumber { get; set; }
	}
}
