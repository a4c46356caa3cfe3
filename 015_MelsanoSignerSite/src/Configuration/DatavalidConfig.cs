using System.Linq;

using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Configuration
{
    /// <summary>
    /// Datavalid service configuration
    /// </summary>
    public class DatavalidConfig
    {
        /// <summary>
        /// Gets or sets whether the subscription id is sent to datavalid as the request tag
        /// </summary>
        public bool AddSubscriptionIdAsRequestTag { get; set; }

        /// <summary>
        /// Gets or sets whether the flow action id is sent to datavalid as the request tag
        /// </summary>
        public bool AddFlowActionIdAsRequestTag { get; set; }

        /// <summary>
        /// Gets or sets which datavalid Service version to use
        /// </summary>
        public DatavalidApiVersions ApiVersion { get; set; } = DatavalidApiVersions.v3;

        /// <summary>
        /// Gets or sets the id of the RFB unified template (Datavalid v5 only)
        /// </summary>
        public string? RfbTemplateId { get; set; }

        /// <summary>
        /// Gets or sets the id of the v5 use case (Datavalid v5 only)
        /// </summary>
        public string? UseCaseId { get; set; }

        /// <summary>
        /// Gets or sets whether only the facial validation is used
        /// </summary>
        public bool UseFacialOnlyValidation { get; set; } = true;

        /// <summary>
        /// Gets or sets the CNPJ of the anuente (indirect access licensed by Datavalid,
        /// OpenConsent v5 only), without punctuation
        /// </summary>
        public string? CnpjAnuente { get; set; }

        /// <summary>
        /// Gets the CNPJ of the anuente, or null when not set (direct access).
        /// Use this when building the OpenConsent session: EndUserInformation.CnpjAnuenteOrNull
        /// </summary>
        public string? CnpjAnuenteOrNull => string.IsNullOrWhiteSpace(CnpjAnuente) ? null : CnpjAnuente;

        /// <summary>
        /// Gets or sets whether the ANY consent service (PGCC v5) is used as the first
        /// authentication step: the same session covers identity and liveness validation,
        /// requiring consent from the validated citizen (license VDRF)
        /// </summary>
        public bool RequiresConsent { get; set; }

        /// <summary>
        /// Gets or sets how many days a collected consent remains valid for new sessions
        /// (same citizen, use case and RfbTemplateId within this window). Default: 90 days
        /// </summary>
        public int ConsentValidityDays { get; set; } = 90;
    }

    /// <summary>
    /// Validates the Datavalid section against the active PGCC service. Each PGCC service
    /// (OpenConsent, Quem Me Viu) has its own required fields, so they are only required
    /// when that PGCC is the one in use: there is no point requiring the fields of a
    /// service the application does not use.
    /// </summary>
    public class DatavalidConfigValidator : IValidateOptions<DatavalidConfig>
    {
        /// <summary>Required fields of each PGCC service, keyed by the PGCC Type value</summary>
        private static readonly Dictionary<string, string[]> requiredPgccSettingsByType =
            new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                ["OpenConsent"] = new[] { "Endpoint", "Cnpj", "Secret" },
                ["QuemMeViu"] = new[] { "ApiKey", "DataProviderCnpj" }
            };

        /// <summary>
        /// This is the raw section read key by key rather than a bound object, because the PGCC
        /// Type decides which keys must exist.
        /// </summary>
        private readonly IConfigurationSection pgccSection;

        public DatavalidConfigValidator(IConfigurationSection pgccSection)
        {
            this.pgccSection = pgccSection;
        }

        public ValidateOptionsResult Validate(string name, DatavalidConfig options)
        {
            List<string> failures = new List<string>();

            // Null when the section or its Type key is absent. The consent and v5 checks below
            // both treat that as a failure.
            string pgccType = pgccSection["Type"];

            // Consent and v5 failures are collected together, so a single startup failure reports
            // every missing setting at once.
            if (options.RequiresConsent)
            {
                // validateConsent is an iterator. AddRange enumerates it right away, so all of its
                // messages land here.
                failures.AddRange(validateConsent(options, pgccType));
            }

            if (options.ApiVersion == DatavalidApiVersions.v5)
            {
                failures.AddRange(validateV5(options, pgccType));
            }

            if (failures.Count != 0)
            {
                return ValidateOptionsResult.Fail(failures);
            }

            return ValidateOptionsResult.Success;
        }

        /// <summary>
        /// The optional consent step (license VDRF) requires OpenConsent v5, because the
        /// ANY consent service and the session TTL only exist there.
        /// </summary>
        private IEnumerable<string> validateConsent(DatavalidConfig options, string pgccType)
        {
            // Consent can fail on version, PGCC type and validity days at the same time. Each
            // check adds its own message.
            if (options.ApiVersion != DatavalidApiVersions.v5)
            {
                yield return
                    "Datavalid:RequiresConsent requires Datavalid:ApiVersion v5";
            }

            // The Type comparison ignores case. A null Type never equals OpenConsent, so it fails
            // here.
            if (!string.Equals(pgccType, "OpenConsent", StringComparison.OrdinalIgnoreCase))
            {
                yield return
                    $"Datavalid:RequiresConsent requires {pgccSection.Path}:Type OpenConsent";
            }

            // The window is checked only when consent is required. Otherwise any value, including
            // zero, is accepted.
            if (options.ConsentValidityDays <= 0)
            {
                yield return
                    "Datavalid:ConsentValidityDays must be positive when Datavalid:RequiresConsent is true";
            }
        }

        /// <summary>
        /// Datavalid v5 relies on the OpenConsent PGCC, so its settings are only required
        /// when PGCC:Type is OpenConsent. Missing or wrong settings only fail when a v5
        /// PGCC operation is called (e.g. the remote signature flow), so a v3-only
        /// deployment would never notice otherwise.
        /// </summary>
        private List<string> validateV5(DatavalidConfig options, string pgccType)
        {
            List<string> failures = new List<string>();

            if (string.IsNullOrWhiteSpace(options.RfbTemplateId))
            {
                failures.Add("Datavalid:RfbTemplateId is required when ApiVersion is v5");
            }

            if (string.IsNullOrWhiteSpace(options.UseCaseId))
            {
                failures.Add("Datavalid:UseCaseId is required when ApiVersion is v5");
            }

            // A blank CnpjAnuente skips this check and means direct access. CnpjAnuenteOrNull
            // returns null for it.
            if (!string.IsNullOrWhiteSpace(options.CnpjAnuente))
            {
                // Example: "12345678000199" passes as 14 ASCII digits. "12.345.678/0001-99" fails
                // because it has punctuation and 18 characters.
                if (options.CnpjAnuente.Length != 14 || !options.CnpjAnuente.All(char.IsAsciiDigit))
                {
                    failures.Add("Datavalid:CnpjAnuente must be 14 digits, without punctuation, or empty for direct access");
                }
            }

            // Without a Type there is no way to know which PGCC keys to require, so v5 fails
            // outright.
            if (string.IsNullOrWhiteSpace(pgccType))
            {
                failures.Add($"The {pgccSection.Path} section (with a Type) is required when {nameof(Datavalid)}:ApiVersion is v5");
            }
            else if (requiredPgccSettingsByType.TryGetValue(pgccType, out string[] required))
            {
                // Only types listed in requiredPgccSettingsByType get their keys checked, and they
                // are matched ignoring case. Any other Type passes with no further checks. A key
                // counts as missing when it is absent or whitespace.
                failures.AddRange(required
                    .Where(setting => string.IsNullOrWhiteSpace(pgccSection[setting]))
                    .Select(setting => $"{pgccSection.Path}:{setting} is required when {pgccSection.Path}:Type is {pgccType}"));
            }

            return failures;
        }
    }
}
