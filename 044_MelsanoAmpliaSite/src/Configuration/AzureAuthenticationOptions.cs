using System;

namespace Melsano.Amplia.Site.Configuration
{
    public class AzureAuthenticationOptions
    {
        /// <summary>
        /// The period for which a token is validity started when validated.
        /// Ex: if a token has 15 minutes of validity left, when validated, it may be
        /// considered still valid if this period is less or iqual to 15 minutes.
        /// </summary>
        public double TokenValidityLimitSeconds
        {
            // Both properties read and write the same TimeSpan, so configuration may give either
            // seconds or a TimeSpan, e.g. 300 seconds equals the 5-minute default.
            get { return this.TokenValidityLimit.TotalSeconds; }
            set { this.TokenValidityLimit = TimeSpan.FromSeconds(value); }
        }

        /// <summary>
        /// <see cref="TokenValidityLimitSeconds"/>
        /// </summary>
        public TimeSpan TokenValidityLimit { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Controls whether authorities should be validated by the credential provider or not.
        /// VERY RISKY TO DISABLE THIS! Allow this only for case studies and local development
        /// </summary>
        public bool ValidateAuthority { get; set; } = true;
    }
}
