/*
 * Groups general application settings: sign-up and certificate-validation switches, key deletion
 * job tuning, app presentation choices and the account deletion mode. Unset enums and references
 * keep their default values.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.ManagedCertificates;

namespace Melsano.Psc.Site.Configuration
{
    public class AppGeneralConfig
    {
        public bool AppSignUpEnabled { get; set; } = true;
        public bool AllowRevocationStatusUnknown { get; set; } = false;
        public bool ValidateCertificateBeforeSignatures { get; set; } = true;

        [System.Obsolete("Use ConfigurationService.AppOrSiteUrl instead")]
        public string AppUrl { get; set; }

        // Jobs
        public int KeyDeletionCheckBatchSize { get; set; } = 100;
        public TimeSpan KeyDeletionCheckMaxAge { get; set; } = TimeSpan.FromHours(12);
        /// <summary>
        /// Minutes view of KeyDeletionCheckMaxAge, writing the same value; the default reads back
        /// as 720, and setting 90 gives one and a half hours.
        /// </summary>
        public double KeyDeletionCheckMaxAgeMinutes
        {
            get { return KeyDeletionCheckMaxAge.TotalMinutes; }
            set { KeyDeletionCheckMaxAge = TimeSpan.FromMinutes(value); }
        }

        // APP
        public bool HidePoweredBy { get; set; } = false;
        public Flavours Flavour { get; set; }
        public PasswordPolicyModel PasswordPolicy { get; set; }
        public AuthorizationPages AuthorizationPage { get; set; }
        public bool RequireCertificateForAppSignUp { get; set; }

        // Account delete
        public AccountDeletionModes AccountDeletionMode { get; set; }
    }
}
