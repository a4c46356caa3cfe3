/*
 * Lists the available key media types: each KeyMediaTypes value is included, except that Online
 * appears only when the Ascertia ADSS configuration reports that it is configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services {
    public class KeyMediaTypeService {
        private readonly IOptions<AscertiaAdssConfig> ascertiaAdssConfig;

        public KeyMediaTypeService(IOptions<AscertiaAdssConfig> ascertiaAdssConfig) {
            this.ascertiaAdssConfig = ascertiaAdssConfig;
        }

        private bool isKeyMediaTypeEnabled(KeyMediaTypes keyMediaType) {
            return keyMediaType switch {
                KeyMediaTypes.Online => ascertiaAdssConfig.Value.IsConfigured(),
                _ => true,
            };
        }

        /// <summary>
        /// Enum.GetValues returns one entry per member name, so Distinct drops repeats when two
        /// names share one numeric value.
        /// </summary>
        public List<KeyMediaTypes> GetEnabledKeyMediaTypes() {
            return Enum
                .GetValues(typeof(KeyMediaTypes))
                .Cast<KeyMediaTypes>().Distinct()
                .Where(km => isKeyMediaTypeEnabled(km))
                .ToList();
        }
    }
}
