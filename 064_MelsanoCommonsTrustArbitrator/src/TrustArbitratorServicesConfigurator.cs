/*
 * Fills TrustArbitratorServicesOptions from the root configuration section plus names added in
 * code. RootConfigSection must be assigned before the options are first built, because Configure
 * reads it directly.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Linq;


namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Configurator for the global/primary options which allows for the inclusion
    /// of additional named Trust Arbitrator services as this class is a container
    /// for TrustArbitratorServicesOptions configurations.
    /// </summary>
    internal class TrustArbitratorServicesConfigurator : IConfigureOptions<TrustArbitratorServicesOptions>
    {
        /// <summary>
        /// Compared ignoring case, so "Main" and "main" count as one name.
        /// </summary>
        private readonly HashSet<string> serviceNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        public IConfigurationSection? RootConfigSection { get; set; }


        public void AddService(string name)
        {
            serviceNames.Add(name);
        }


        public void Configure(TrustArbitratorServicesOptions options)
        {
            // A missing DefaultService key falls back to the default options name, the empty
            // string.
            options.DefaultService = RootConfigSection!.GetValue<string?>(nameof(TrustArbitratorServicesOptions.DefaultService)) ?? Microsoft.Extensions.Options.Options.DefaultName;
            // A Type value at the root means the root itself describes a service, which
            // GetAllTrustArbitratorServices then includes under the default name.
            options.HasDefaultNamedService = !string.IsNullOrEmpty(RootConfigSection!.GetValue<string?>(nameof(TrustArbitratorOptions.Type)));

            // Only child sections that have children of their own count as named services; plain
            // keys such as DefaultService or Type are skipped.
            var childConfigSections = RootConfigSection!.GetChildren()
                .Where(c => c.GetChildren().Any())
                .Select(s => s.Key);

            // Names from configuration come first, then names added in code; names differing only
            // in case are dropped, keeping the first spelling.
            options.NamedServices = childConfigSections
                .Concat(serviceNames)
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .ToList();
        }
    }
}
