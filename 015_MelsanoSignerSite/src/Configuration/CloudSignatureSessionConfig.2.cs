/*
 * Settings for cloud signature sessions, including a default expiration kept within bounds.
 */
using System;

namespace Melsano.Signer.Site.Configuration
{
    public class CloudSignatureSessionConfig
    {
        public bool Enabled { get; set; }
        public bool OrganizationAllowsSessionsByDefault { get; set; } = true;
        public int DefaultSessionExpirationMinutes { get; set; } = 12 * 60; // 12 hours
        public bool CheckboxCheckedByDefault { get; set; } = true;
        /// <summary>
        /// Clamps to 1..10080 minutes, so 0 becomes 1, 20000 becomes 10080 and the 720 default
        /// passes unchanged.
        /// </summary>
        public int EffectiveDefaultSessionExpirationMinutes => Math.Clamp(DefaultSessionExpirationMinutes, 1, 10080); // maximum 7 days
    }
}
