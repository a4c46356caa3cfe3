/*
 * Exposes typed application settings over BaseSettingsManager and adds the setting-specific rules.
 * The properties read each setting through the base getters, with defaults for the enums.
 * Validation decides which raw strings a setting may take and returns false instead of throwing
 * for malformed ones. GetModelList turns every setting into a model for display, and WrapException
 * wraps errors in SettingException with the setting key.
 */
namespace Melsano.TelreTo.Site.Classes
{
    using System;
    using System.Linq;
    using Melsano.CommonEntityFramework;
    using Melsano.TelreTo.Api;
    using Melsano.TelreTo.Api.Setting;

    public class SettingsManager : BaseSettingsManager<Settings>
    {
        public SettingsManager(ApplicationDbContext context) : base(context)
        {
        }

        #region Sugar properties

        /// <summary>
        /// IsPrivateInstance and NewcomerDateFormat are read without preferDb, unlike the other
        /// properties here.
        /// </summary>
        public bool IsPrivateInstance => GetBoolValue(Settings.IsPrivateInstance);

        public byte[] SdkLicense => GetBinaryBase64Value(Settings.SdkLicense, preferDb: true);

        public string NewcomerCulture => GetStringValue(Settings.NewcomerCulture, preferDb: true);
        public DateFormats NewcomerDateFormat => GetEnumValue(Settings.NewcomerDateFormat, DateFormats.dd_MM_yyyy);
        public string NewcomerTimeZone => GetStringValue(Settings.NewcomerTimeZone, preferDb: true);

        public StorageServices StorageService => GetEnumValue(Settings.StorageService, StorageServices.Database, preferDb: true);
        public string LocalStorageDirectory => GetStringValue(Settings.LocalStorageDirectory, preferDb: true);
        public string AzureConfiguration => GetStringValue(Settings.AzureConfiguration, preferDb: true);
        public string AmazonS3Configuration => GetStringValue(Settings.AmazonS3Configuration, preferDb: true);

        public CacheConfigurations CacheConfiguration => GetEnumValue(Settings.CacheConfiguration, CacheConfigurations.Default, preferDb: true);

        public BStamperService BStamperConfiguration => GetEnumValue(Settings.BStamperConfiguration, BStamperService.Disabled, preferDb: true);
        /// <summary>
        /// True only for Enabled; with the setting unset, the Disabled default makes it false.
        /// </summary>
        public bool IsBStamperEnabled => BStamperConfiguration == BStamperService.Enabled;
        public string BStamperUri => GetStringValue(Settings.BStamperUri, preferDb: true);
        public string BStamperApiKey => GetStringValue(Settings.BStamperApiKey, preferDb: true);
        
        #endregion


        public System.Collections.Generic.List<SettingModel> GetModelList()
        {
            // IsNullable is the negation of IsRequired, and the value shown comes from
            // GetDisplayValue rather than from a raw read.
            return Enumerate().Select(i => new SettingModel
            {
                Key = i.Key,
                IsSensitive = i.IsSensitive,
                IsNullable = !i.IsRequired,
                Value = GetDisplayValue(i.Key)
            }).ToList();
        }

        protected override bool ValidateSetting(Settings key, string value)
        {
            try
            {
                switch (key)
                {
                    case Settings.IsPrivateInstance:
                        // Parse exceptions from here and from Base64 decoding are caught below and
                        // turn into false.
                        bool.Parse(value);
                        return true;

                    case Settings.SdkLicense:
                        Convert.FromBase64String(value);
                        return true;

                    case Settings.StorageService:
                        // Enum names must match exactly, including case: with a member named
                        // Database, "database" is rejected.
                        return Enum.GetNames(typeof(StorageServices)).Any(n => n == value);

                    case Settings.AzureConfiguration:
                    case Settings.AmazonS3Configuration:
                        // Exactly three non-empty parts are required: "a;b;c" passes, while "a;;c"
                        // and "a;b" fail.
                        string[] parts = value.Split(';');
                        return (parts.Length == 3) && parts.All(f => f.Length > 0);

                    case Settings.CacheConfiguration:
                        return Enum.GetNames(typeof(CacheConfigurations)).Any(n => n == value);

                    case Settings.BStamperConfiguration:
                        return Enum.GetNames(typeof(BStamperService)).Any(n => n == value);

                    case Settings.BStamperUri:
                        Uri uri;
                        // Only absolute http or https URIs pass.
                        return Uri.TryCreate(value, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

                    default:
                        // Keys with no rule accept any value.
                        return true;
                }
            }
            catch
            {
                // Any exception, including a null value reaching Parse or Split, is reported as an
                // invalid value.
                return false;
            }
        }

        protected override Exception WrapException(Settings key, Exception exception)
        {
            return new SettingException(key, exception);
        }
    }

    public class SettingException : Exception
    {
        public Settings Setting { get; private set; }

        public SettingException(Settings setting, Exception innerException) : base($"An error relative to the {setting} setting occurred. Check the inner exception for details.", innerException)
        {
            this.Setting = setting;
        }
    }
}
