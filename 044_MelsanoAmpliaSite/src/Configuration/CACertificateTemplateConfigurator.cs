/*
 * Fills named CACertificateTemplateOptions from two configuration sections: a legacy section,
 * which is read whatever the name, and then the child of the base section that matches the options
 * name. Each source is bound into a private intermediate class whose Bind copies only the values
 * that are present, so settings that are absent leave the options untouched. Nullable flags
 * overwrite, so the base section wins over the legacy one, but policies and key usages are
 * appended to any existing list, so entries from both sources add up. The legacy shape binds
 * usages as enum lists, while the newer shape takes one string parsed by Util.ParseEnumList.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Linq;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Site.Classes;

namespace Melsano.Amplia.Site.Configuration
{
    public class CACertificateTemplateConfigurator : IConfigureNamedOptions<CACertificateTemplateOptions>
    {
        /// <summary>
        /// Parent section whose children are keyed by options name; Configure reads the child
        /// matching the requested name.
        /// </summary>
        private readonly IConfigurationSection baseConfigSection;
        private readonly IConfigurationSection legacyConfigSection;

        public CACertificateTemplateConfigurator(
            IConfigurationSection baseConfigSection,
            IConfigurationSection legacyConfigSection)
        {
            this.baseConfigSection = baseConfigSection;
            this.legacyConfigSection = legacyConfigSection;
        }

        /// <summary>
        /// Sends the unnamed call down the named path with Options.DefaultName, so both entry
        /// points share the same lookup.
        /// </summary>
        public void Configure(CACertificateTemplateOptions options)
        {
            Configure(Options.DefaultName, options);
        }

        public void Configure(string name, CACertificateTemplateOptions options)
        {
            // Load from legacy config first. If set, must be overridden by newer config.
            if (legacyConfigSection.Exists())
            {
                var legacyConfig = new LegacyConfig();
                legacyConfigSection.Bind(legacyConfig);
                legacyConfig.Bind(options);
            }
            // Looks up the child by name: the name "Issuer" reads the "Issuer" child of the base
            // section, and a missing child makes Exists false, leaving only what the legacy step
            // set.
            var section = baseConfigSection.GetSection(name);
            if (section.Exists())
            {
                var config = new Config();
                section.Bind(config);
                config.Bind(options);
            }
        }

        /// <summary>
        /// Newer settings shape where every member is nullable, so an unset key can be told apart
        /// from an explicit false or empty value.
        /// </summary>
        private class Config
        {
            public List<CertificatePolicyModel>? Policies { get; set; }
            public bool? IncludeSubjectKeyId { get; set; }
            public bool? IncludeAuthorityKeyId { get; set; }
            public string? KeyUsages { get; set; }
            public string? ExtendedKeyUsages { get; set; }
            public bool? RandomSerialNumber { get; set; }


            public void Bind(CACertificateTemplateOptions options)
            {
                if (Policies?.Any() == true)
                {
                    // ??= creates the list only when none exists, and AddRange then appends, so a
                    // legacy section with two policies and a base section with one leave three.
                    options.Policies ??= new List<CertificatePolicyModel>();
                    options.Policies.AddRange(Policies);
                }
                if (IncludeSubjectKeyId.HasValue)
                {
                    options.IncludeSubjectKeyId = IncludeSubjectKeyId.Value;
                }
                if (IncludeAuthorityKeyId.HasValue)
                {
                    options.IncludeAuthorityKeyId = IncludeAuthorityKeyId.Value;
                }
                // Null or empty strings are skipped, so an empty setting cannot clear usages
                // already added from the legacy section.
                if (!string.IsNullOrEmpty(KeyUsages))
                {
                    options.KeyUsages ??= new List<KeyUsages>();
                    options.KeyUsages.AddRange(Util.ParseEnumList<KeyUsages>(KeyUsages));
                }
                if (!string.IsNullOrEmpty(ExtendedKeyUsages))
                {
                    options.ExtendedKeyUsages ??= new List<ExtendedKeyUsages>();
                    options.ExtendedKeyUsages.AddRange(Util.ParseEnumList<ExtendedKeyUsages>(ExtendedKeyUsages));
                }
                if (RandomSerialNumber.HasValue)
                {
                    options.RandomSerialNumber = RandomSerialNumber.Value;
                }
            }
        }

        /// <summary>
        /// Legacy shape with the same rules as Config, except that usages bind directly as enum
        /// lists.
        /// </summary>
        private class LegacyConfig
        {
            public List<CertificatePolicyModel>? Policies { get; set; }
            public bool? IncludeSubjectKeyId { get; set; }
            public bool? IncludeAuthorityKeyId { get; set; }
            public List<KeyUsages>? KeyUsages { get; set; }
            public List<ExtendedKeyUsages>? ExtendedKeyUsages { get; set; }
            public bool? RandomSerialNumber { get; set; }


            public void Bind(CACertificateTemplateOptions options)
            {
                if (Policies?.Any() == true)
                {
                    options.Policies ??= new List<CertificatePolicyModel>();
                    options.Policies.AddRange(Policies);
                }
                if (IncludeSubjectKeyId.HasValue)
                {
                    options.IncludeSubjectKeyId = IncludeSubjectKeyId.Value;
                }
                if (IncludeAuthorityKeyId.HasValue)
                {
                    options.IncludeAuthorityKeyId = IncludeAuthorityKeyId.Value;
                }
                if (KeyUsages?.Any() == true)
                {
                    options.KeyUsages ??= new List<KeyUsages>();
                    options.KeyUsages.AddRange(KeyUsages);
                }
                if (ExtendedKeyUsages?.Any() == true)
                {
                    options.ExtendedKeyUsages ??= new List<ExtendedKeyUsages>();
                    options.ExtendedKeyUsages.AddRange(ExtendedKeyUsages);
                }
                if (RandomSerialNumber.HasValue)
                {
                    options.RandomSerialNumber = RandomSerialNumber.Value;
                }
            }
        }
    }
}
