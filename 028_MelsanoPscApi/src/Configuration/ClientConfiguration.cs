/*
 * Groups client-facing settings: app URL, name and minimum version, store URLs per mobile
 * platform, feature flags, configurable fields, a password policy, the authorization page and
 * request version. Nothing here validates them, so unset flags read false and the version reads
 * zero.
 */
using Melsano.Psc.Api.ManagedCertificates;

namespace Melsano.Psc.Api.Configuration
{
    public class ClientConfiguration
    {
        public string AppUrl { get; set; }

        public string AppName { get; set; }

        public string AppMinVersion { get; set; }

        public string MobileAppAndroidStoreUrl { get; set; }

        public string MobileAppIOSStoreUrl { get; set; }

        public bool IsAppCheckEnabled { get; set; }

        public bool IsAccountDeletionEnabled { get; set; }

        public bool HidePoweredBy { get; set; }

        public FieldsConfiguration ConfigurableFields { get; set; }

        public PasswordPolicyModel PasswordPolicy { get; set; }

        public AuthorizationPages AuthorizationPage { get; set; }

        public int CurrentAuthorizationRequestVersion { get; set; }
    }
}
