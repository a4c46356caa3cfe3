/*
 * Reads .resx localization files through the customizable asset loader and caches each culture's
 * key/value pairs in memory. Resource sets are keyed by culture name and loaded lazily the first
 * time a culture is requested. Their file names combine the resource name with the culture name.
 * GetResourceSet loads the requested culture and can join it with parent cultures already in the
 * cache. The GetString overloads first trigger that load and then look names up in the cache: one
 * walks up the culture parents, and the other checks only the given culture.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;

using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services.Localization
{
    /// <summary>
    /// Resource managers that loads resource localizations customizable via the customizable asset loader.
    /// </summary>
    public class CustomizableResourceManager
    {
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        /// <summary>
        /// Maps a culture name to its loaded resources. The Lazy wrapper makes the file load run
        /// once per culture, even when several threads race through GetOrAdd.
        /// </summary>
        private readonly ConcurrentDictionary<string, Lazy<ConcurrentDictionary<string, string>>> resourcesCache = new ConcurrentDictionary<string, Lazy<ConcurrentDictionary<string, string>>>();

        public CustomizableResourceManager(ICustomizableAssetLoader customizableAssetLoader, string resourceName)
        {
            this.customizableAssetLoader = customizableAssetLoader;
            ResourceName = resourceName;
        }

        public string ResourceName { get; }

        public virtual ConcurrentDictionary<string, string> GetResourceSet(CultureInfo culture, bool tryParents)
        {
            // Only the requested culture is loaded here; parent cultures are read further down
            // only if they are already cached.
            var resourcesDictionary = this.getOrLoadResourceSet(culture);

            if (tryParents)
            {
                // Entries from the most specific culture are added first, and TryAdd ignores later
                // duplicates. For "pt-BR", a key present in both "pt-BR" and a cached "pt" keeps
                // its "pt-BR" value.
                var joinedResourcesDictionary = new ConcurrentDictionary<string, string>();

                do
                {
                    if (this.resourcesCache.TryGetValue(culture.Name, out var cachedResourceLazy))
                    {
                        foreach (var resource in cachedResourceLazy.Value)
                        {
                            joinedResourcesDictionary.TryAdd(resource.Key, resource.Value);
                        }
                    }

                    culture = culture.Parent;
                }
                while (culture != CultureInfo.InvariantCulture);

                return joinedResourcesDictionary;
            }

            return resourcesDictionary;
        }

        public virtual string GetString(string name)
        {
            var culture = CultureInfo.CurrentUICulture;
            // The returned set is discarded; the call only makes sure the current UI culture's
            // file is in the cache.
            this.GetResourceSet(culture, tryParents: true);

            // Short-circuit if we don't have any resource sets in the memory cache
            if (this.resourcesCache.Count == 0)
            {
                return null;
            }

            // Walks from the specific culture to its parents, for example "pt-BR" then "pt", and
            // returns the first cached value. The invariant culture is checked only when it is the
            // current UI culture itself, because the loop ends once a culture equals its parent.
            do
            {
                if (this.resourcesCache.TryGetValue(culture.Name, out var cachedResourcesLazy)
                    && cachedResourcesLazy.Value.TryGetValue(name, out var cachedResource))
                {
                    return cachedResource;
                }

                culture = culture.Parent;
            }
            while (culture != culture.Parent);

            return null;
        }

        public virtual string GetString(string name, CultureInfo culture)
        {
            this.GetResourceSet(culture, tryParents: true);

            // Only the exact culture name is consulted here, with no fallback to parent cultures.
            if (!this.resourcesCache.TryGetValue(culture.Name, out var cachedResources)
                || !cachedResources.Value.TryGetValue(name, out var cachedResource))
            {
                return null;
            }

            return cachedResource;
        }

        private ConcurrentDictionary<string, string> getOrLoadResourceSet(CultureInfo culture)
        {
            // For ResourceName "Views.Home" and culture "pt-BR", this loads
            // "Views.Home.pt-BR.resx". The invariant culture has an empty name, which gives
            // "Views.Home..resx".
            return this.resourcesCache.GetOrAdd(
                culture.Name,
                (cultureName) => new Lazy<ConcurrentDictionary<string, string>>(
                        () => new ConcurrentDictionary<string, string>(this.loadResources($"{this.ResourceName}.{cultureName}.resx"))))
                .Value;
        }

        private IDictionary<string, string> loadResources(string fileName)
        {
            var resources = new Dictionary<string, string>();

            // Blocks the calling thread until the asynchronous asset loader finishes. Task.Run
            // starts the call on the thread pool, so the wait does not depend on the caller's
            // synchronization context. Only the asset bytes are used.
            var (resxFile, _) = Task.Run(() => this.customizableAssetLoader.GetAssetAsync(fileName)).GetAwaiter().GetResult();

            // A missing asset yields an empty dictionary. That empty dictionary is cached like a
            // real set, so the file is not requested again for that culture.
            if (resxFile != null)
            {
                using var resxFileMemoryStream = new MemoryStream(resxFile);

                var resxFileDocument = XDocument.Load(resxFileMemoryStream);

                // Selects each data element under the document's root element, which is the layout
                // of standard .resx files.
                var nodes = resxFileDocument.XPathSelectElements("root/data");

                foreach (var node in nodes)
                {
                    var key = node.Attribute("name");
                    // The value is the first descendant element of the data node, usually its
                    // value child. Data nodes without a name attribute or any child element are
                    // skipped, and a repeated name keeps its last value.
                    var value = node.Descendants().FirstOrDefault();

                    if (key != null && value != null)
                    {
                        resources[key.Value] = value.Value;
                    }
                }
            }

            return resources;
        }
    }
}
