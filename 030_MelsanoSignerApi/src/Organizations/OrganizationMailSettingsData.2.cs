/*
 * Mail branding settings: the four color strings are Required for data-annotation validation,
 * while support address, subject prefix and extra content are optional. The subclass below adds an
 * uploaded logo for requests.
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

	public class OrganizationMailSettingsData : BaseOrganizationMailSettingsData
	{
		public UploadModel Logo { get; set; }
	}
}
