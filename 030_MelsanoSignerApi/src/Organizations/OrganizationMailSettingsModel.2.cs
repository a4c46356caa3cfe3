/*
 * Mail settings in read form, with the logo given as a URL.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationMailSettingsModel : BaseOrganizationMailSettingsData
	{
		public string LogoUrl { get; set; }
	}
}
