/*
 * Holds certificate management settings: key store, issuing service, PUK generation and policy,
 * session timeouts, lock options for each authentication factor, and the expiration-check batch
 * size. Each timeout is stored as a TimeSpan and also exposed as a double of minutes that converts
 * both ways, so configuration can set either form. The obsolete OperationSession properties are
 * aliases with no storage of their own.
 */
using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.Configuration
{
    public class CertificateManagementConfig
    {
        /// <summary>
        /// The key store uri to use the service (can be auto:/// for default, or use full uri depending on the signing service)
        /// </summary>
        public string KeyStore { get; set; } = null!;

        /// <summary>
        /// The issuing process service, <see cref="CertificateIssuingServices"/> for more information.
        /// </summary>
        public CertificateIssuingServices IssuingService { get; set; } = CertificateIssuingServices.Local;

        /// <summary>
        /// The length of the auto-generated puk.
        /// </summary>
        public int PukGenerationLength { get; set; } = 8;

        /// <summary>
        /// Minutes view of IssueSessionTimeout: setting 7.5 stores 7 minutes 30 seconds, and
        /// reading returns TotalMinutes, which is 7.5 again.
        /// </summary>
        public double IssueSessionTimeoutMinutes { get => IssueSessionTimeout.TotalMinutes; set => IssueSessionTimeout = TimeSpan.FromMinutes(value); }

        public TimeSpan IssueSessionTimeout { get; set; } = TimeSpan.FromMinutes(15);

        public double AuthenticationSessionTimeoutMinutes { get => AuthenticationSessionTimeout.TotalMinutes; set => AuthenticationSessionTimeout = TimeSpan.FromMinutes(value); }

        public TimeSpan AuthenticationSessionTimeout { get; set; } = TimeSpan.FromMinutes(15);

        public double DefaultOperationSessionTimeoutMinutes
        {
            get => DefaultOperationSessionTimeout.TotalMinutes;
            set => DefaultOperationSessionTimeout = TimeSpan.FromMinutes(value);
        }

        public TimeSpan DefaultOperationSessionTimeout { get; set; } = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Writes through to DefaultOperationSessionTimeout, so the old and new names always read
        /// the same value.
        /// </summary>
        [Obsolete("Prefer DefaultOperationSessionTimeout instead as it better frames the fact that this is only relevant when a SessionLifetime is not proposed by the requester.")]
        public TimeSpan OperationSessionTimeout { get => DefaultOperationSessionTimeout; set => DefaultOperationSessionTimeout = value; }

        [Obsolete("Prefer DefaultOperationSessionTimeoutMinutes instead as it better frames the fact that this is only relevant when a SessionLifetime is not proposed by the requester.")]
        public double OperationSessionTimeoutMinutes { get => DefaultOperationSessionTimeoutMinutes; set => DefaultOperationSessionTimeoutMinutes = value; }

        public double SmsAuthNumberChangeSessionTimeoutMinutes
        {
            get => SmsAuthNumberChangeSessionTimeout.TotalMinutes;
            set => SmsAuthNumberChangeSessionTimeout = TimeSpan.FromMinutes(value);
        }

        public TimeSpan SmsAuthNumberChangeSessionTimeout { get; set; } = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Null-forgiving default means no instance is created here, so it stays null unless
        /// configuration binding or other code sets it.
        /// </summary>
        public SmsAuthenticationConfig SmsAuth { get; set; } = null!;

        public class SmsAuthenticationConfig : AuthenticationLockOptions
        {
            public int CodeSize { get; set; }
        }

        public OtpAuthenticationConfig OtpAuth { get; set; } = null!;

        /// <summary>
        /// Adds OTP-specific settings on top of the shared lock options, and both keep their
        /// defaults when they are not configured.
        /// </summary>
        public class OtpAuthenticationConfig : AuthenticationLockOptions
        {
            public int NewClientsStepSeconds { get; set; } = 15;

            public int VerificationWindow { get; set; } = 1;
        }

        public AuthenticationLockOptions PinAuth { get; set; } = null!;

        public AuthenticationLockOptions PukAuth { get; set; } = null!;

        /// <summary>
        /// Picks the lock options for the factor being checked: IsPin true gives PinAuth, otherwise
        /// PukAuth, and either may be null if it was never set.
        /// </summary>
        public AuthenticationLockOptions GetPinOrPukAuth(PinOrPuk pinOrPuk)
        {
            return pinOrPuk.IsPin ? PinAuth : PukAuth;
        }

        public bool EnablePreventivePartitionUnlock { get; set; }

        public PasswordPolicyConfig PukPolicy { get; set; } = null!;

        public int ExpirationCheckBatchSize { get; set; } = 1000;
    }
}
