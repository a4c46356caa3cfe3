/*
 * Looks each name up first in the customizable resource manager and otherwise in the wrapped
 * default localizer. The formatting indexer and GetAllStrings both build on that same lookup. A
 * customized text is reported as found, with the resource manager's ResourceName as its searched
 * location, and each use of one is logged at debug level.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.Localization
{
    /// <summary>
    /// A string localizer whose texts the instance may customize: a customized text of the current
    /// UI culture (or a parent culture) wins, any other name falls back to the embedded resources.
    /// </summary>
    public class CustomizableStringLocalizer : IStringLocalizer
    {
        private readonly CustomizableResourceManager resourceManager;
        private readonly IResourceNamesCache resourceNamesCache;
        private readonly IStringLocalizer defaultLocalizer;
        private readonly ILogger<CustomizableStringLocalizer> logger;

        public CustomizableStringLocalizer(CustomizableResourceManager resourceManager, IResourceNamesCache resourceNamesCache,
            IStringLocalizer defaultLocalizer, ILogger<CustomizableStringLocalizer> logger)
        {
            this.resourceManager = resourceManager;
            this.resourceNamesCache = resourceNamesCache;
            this.defaultLocalizer = defaultLocalizer;
            this.logger = logger;
        }

        public LocalizedString this[string name]
        {
            get
            {
                // A null answer means no customized text exists for this name in the current
                // lookup, so the default localizer decides, including its own not-found result.
                var customized = resourceManager.GetString(name);
                if (customized == null)
                {
                    return defaultLocalizer[name];
                }
                logger.LogDebug("Customized text used for {Name} of {Resource}", name, resourceManager.ResourceName);
                return new LocalizedString(name, customized, resourceNotFound: false, searchedLocation: resourceManager.ResourceName);
            }
        }

        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                // Reuses the plain indexer, so customized and default texts format the same way.
                // The format is applied with CurrentCulture, so "{0:N2}" with 1234.5 gives
                // "1,234.50" under en-US. The ResourceNotFound flag and the location of the lookup
                // are kept as they were.
                var format = this[name];
                return new LocalizedString(name, string.Format(CultureInfo.CurrentCulture, format.Value, arguments), format.ResourceNotFound, format.SearchedLocation);
            }
        }

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            var customized = resourceManager.GetResourceSet(CultureInfo.CurrentUICulture, includeParentCultures);
            // Customized entries come first. A default string is dropped when a customized entry
            // has the same key, so each name appears once and the customized text wins. ToList
            // runs both enumerations immediately, not when the caller iterates.
            return customized.Select(c => new LocalizedString(c.Key, c.Value, false, resourceManager.ResourceName))
                .Concat(defaultLocalizer.GetAllStrings(includeParentCultures).Where(s => !customized.ContainsKey(s.Name)))
                .ToList();
        }
    }
}
