/*
 * Keeps three lazily built views of holder file types: the valid set, made of every
 * HolderFileTypes name plus the configured extra types; the enabled set, made of flavour-enabled
 * types, order-config additions and extra types; and a map from extra type to display name.
 * CheckHolderFileTypesValid tests incoming strings against the valid set. GetName localizes enum
 * types with a plural form and falls back to configured names for extra types. Each view is built
 * on first use and then reused for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using BrazilExceptionCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using ApiException = Melsano.AmpliaRegNg.Site.Classes.ApiException;

namespace Melsano.AmpliaRegNg.Site.Services {
    public class HolderFileTypeService {
        private readonly IFlavourService flavourService;
        private readonly IOptions<OrderConfig> orderConfig;
        private readonly IOptions<HolderFileTypesConfig> holderFileTypesConfig;
        private readonly IStringLocalizer<HolderFileTypeService> localizer;
        /// <summary>
        /// Each Lazy runs its builder once on first access; later calls return that same list or
        /// dictionary.
        /// </summary>
        private readonly Lazy<List<string>> validHolderFileTypes;
        private readonly Lazy<List<string>> enabledHolderFileTypes;
        private readonly Lazy<Dictionary<string, string>> extraTypeNames;
        public List<string> EnabledHolderFileTypes => enabledHolderFileTypes.Value;

        public HolderFileTypeService(
            IFlavourService flavourService,
            IOptions<OrderConfig> orderConfig,
            IOptions<HolderFileTypesConfig> holderFileTypesConfig,
            IStringLocalizer<HolderFileTypeService> localizer
        ) {
            this.flavourService = flavourService;
            this.orderConfig = orderConfig;
            this.holderFileTypesConfig = holderFileTypesConfig;
            this.localizer = localizer;
            validHolderFileTypes = new Lazy<List<string>>(getValidHolderFileTypes);
            enabledHolderFileTypes = new Lazy<List<string>>(getEnabledHolderFileTypes);
            extraTypeNames = new Lazy<Dictionary<string, string>>(getExtraTypeNames);
        }

        /// <summary>
        /// Distinct collapses an extra type whose Type equals an enum member name, so that name
        /// appears only once.
        /// </summary>
        private List<string> getValidHolderFileTypes() {
            return Enum.GetValues<HolderFileTypes>()
                .Select(t => t.ToString())
                .Concat(holderFileTypesConfig.Value.ExtraTypes.Select(t => t.Type))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Order is flavour types, then additional order types, then extra types; Distinct keeps
        /// the first occurrence of each string.
        /// </summary>
        private List<string> getEnabledHolderFileTypes() {
            return flavourService.GetEnabledHolderFileTypes().Select(t => t.ToString())
                .Concat(orderConfig.Value.AdditionalHolderFileTypesList.Select(t => t.ToString()))
                .Concat(holderFileTypesConfig.Value.ExtraTypes.Select(t => t.Type))
                .Distinct()
                .ToList();
        }

        private Dictionary<string, string> getExtraTypeNames() {
            // ToDictionary throws on first access if two extra types share the same Type value.
            return holderFileTypesConfig.Value.ExtraTypes.ToDictionary(t => t.Type, t => t.Name);
        }

        public void CheckHolderFileTypesValid(IEnumerable<string> holderFileTypes) {
            // Null input passes silently, and an empty sequence passes as well because it has
            // nothing invalid.
            if (holderFileTypes == null) {
                return;
            }

            // The query is deferred: Any evaluates it once and string.Join evaluates it again,
            // listing every invalid entry including repeats; matching uses List.Contains, which is
            // case-sensitive.
            var invalidHolderFileTypes = holderFileTypes
                .Where(t => !validHolderFileTypes.Value.Contains(t));

            if (invalidHolderFileTypes.Any()) {
                throw new ApiException(
                    BrazilExceptionCodes.ReceivedHolderFileTypeNotValid,
                    "Invalid holder file type(s): " + string.Join(", ", invalidHolderFileTypes)
                );
            }
        }

        public string GetName(string type, int count) {
            // Enum.TryParse here is case-sensitive and also accepts numeric strings; anything that
            // does not parse is treated as an extra type, which throws if it is not configured.
            if (!Enum.TryParse<HolderFileTypes>(type, out var holderFileType)) {
                return GetExtraTypeName(type);
            }

            // The resource key has the form "HolderFileTypes.<member>", and count is passed with
            // it to Plural.
            return localizer.Plural(count, $"{nameof(HolderFileTypes)}.{holderFileType}");
        }

        /// <summary>
        /// This delegates to HolderFileTypeEncoding and does not consult the configured extra types
        /// map.
        /// </summary>
        public bool IsExtraType(string type) {
            return HolderFileTypeEncoding.IsExtraType(type);
        }

        public string GetExtraTypeName(string type) {
            // An unknown type raises a plain Exception, not an ApiException with an error code.
            if (!extraTypeNames.Value.TryGetValue(type, out var name)) {
                throw new Exception($"Unknown holder file type: '{type}'");
            }

            return name;
        }
    }
}
