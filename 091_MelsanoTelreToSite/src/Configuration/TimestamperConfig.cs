/*
 * Holds one timestamper's connection settings and turns its comma-separated tier text into tier
 * identifiers. GetTierList splits and parses that text again on every call, and IsValidForTier
 * uses the resulting list to decide whether this timestamper serves a given tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.TelreTo.Site.Configuration {
    public enum TimestamperAuthenticationTypes {
        None,
        OAuthBearerToken,
        BasicAuthentication
    }
    public class TimestamperConfig {
        public TimestamperAuthenticationTypes AuthenticationType { get; set; }
        public string? Url { get; set; }
        public string? BearerToken { get; set; }

        public string? Username { get; set; }
        public string? Password { get; set; }

        public string? Tiers { get; set; }

        /// <summary>
        /// Gets the list of tiers this timestamper is configured for.
        /// </summary>
        public List<Guid> GetTierList() {
            if (!string.IsNullOrEmpty(Tiers)) {
                // Entries are trimmed and blanks dropped, so " PkiBrazil , ,MelsanoTest" yields
                // two ids; a single unrecognized entry makes parseTier throw FormatException,
                // failing the whole call.
                return Tiers.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(s => parseTier(s)).ToList();
            } else {
                return new List<Guid>();
            }
        }
        /// <summary>
        /// Checks whether this timestamper may be used for the given tier (no configured tiers means any tier).
        /// </summary>
        public bool IsValidForTier(Guid tierId) {
            var list = GetTierList();
            // An empty list, from null, empty or comma-only text, accepts every tier.
            return !list.Any() || list.Contains(tierId);
        }

        /// <summary>
        /// The two known names match ignoring case before any GUID parsing is tried.
        /// </summary>
        private static Guid parseTier(string s) {
            if (s.Equals("PkiBrazil", StringComparison.InvariantCultureIgnoreCase)) {
                return Melsano.TelreTo.Api.StandardTimestampTiers.PkiBrazil;
            } else if (s.Equals("MelsanoTest", StringComparison.InvariantCultureIgnoreCase)) {
                return Melsano.TelreTo.Api.StandardTimestampTiers.MelsanoTest;
            } else {
                if (Guid.TryParse(s, out var id)) {
                    return id;
                } else {
                    throw new FormatException($"Unrecognized timestamp tier identifier: '{s}'");
                }
            }
        }
    }
}
