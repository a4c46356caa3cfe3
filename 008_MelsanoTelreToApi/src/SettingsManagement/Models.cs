using Melsano.Spa.Api;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.SettingsManagement
{
    public class WebhookSettingsModel
    {
        public WebhookAuthenticationTypes AuthType { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Secret is paired with AuthType above. The same pair appears in
        /// FileValidationSettingsModel.
        /// </summary>
        public string Secret { get; set; }

        public bool Enabled { get; set; }
    }
    
    public class FileValidationSettingsModel
    {
        public WebhookAuthenticationTypes AuthType { get; set; }

        public string Url { get; set; }

        public string Secret { get; set; }

        /// <summary>
        /// Unlike WebhookSettingsModel, this model adds AcceptOnError. All other fields mirror the
        /// webhook settings.
        /// </summary>
        public bool AcceptOnError { get; set; }

        public bool Enabled { get; set; }
    }

    public class ThemeSettingsData
    {
        public string Theme { get; set; }

        /// <summary>
        /// The light and dark logos are separate uploads. Neither carries a Required attribute, so
        /// either may be left null.
        /// </summary>
        public UploadModel NewLightLogo { get; set; }

        public UploadModel NewDarkLogo { get; set; }
    }

    public class ThemeSettingsModel
    {
        // Gets or sets the current defined theme
        public string DefinedTheme { get; set; }

        public int AssetsVersion { get; set; }

        public List<ThemeModel> Themes { get; set; }
    }

    public class ThemeModel
    {
        // Gets or sets the name of the theme
        public string Name { get; set; }

        // Gets or sets the primary color of the theme
        public string Primary { get; set; }

        // Gets or sets the accent color of the theme
        public string Accent { get; set; }
    }
}
