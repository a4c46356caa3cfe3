/*
 * Mail theme fields shared by input and output: four required colour strings plus optional support
 * address, subject prefix and extra content. The output model adds LogoUrl as a string, while
 * OrganizationMailSettingsData takes an UploadModel instead.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Organizations
{
	public class BaseOrganizationMailSettingsData
	{
		[Required]
		public string ThemeColor { get; set; }
		[Required]
		public string ThemeLinkColor { get; set; }
		[Required]
		public string ButtonBackgroundColor { get; set; }
		[Required]
		public string ButtonTextColor { get; set; }

		public string SupportEmailAddress { get; set; }
		public string EmailSubjectPrefix { get; set; }
		public string EmailExtraContent { get; set; }
	}

	public class OrganizationMailSettingsModel : BaseOrganizationMailSettingsData
	{
		public string LogoUrl { get; set; }
	}
}
