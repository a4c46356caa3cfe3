/*
 * Holds a clickwrap terms version and flags for which signature kinds require it.
 */
namespace Melsano.Signer.Api.Clickwrap
{
	public class ClickwrapTermModel
	{
		public string Version { get; set; }

		public bool RequiredForElectronicSignature { get; set; }

		public bool RequiredForCertificateSignature { get; set; }
	}
}
