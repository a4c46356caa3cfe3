/*
 * Timestamper setting; the nullable flag lets the value be absent.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationTimestamperSettingsModel
	{
		public bool? Enabled { get; set; }
	}
}
