/*
 * Builds string localizers that pair a customizable resource manager, fed by the asset loader,
 * with the framework's default ResourceManager-based localizer for the same resource. Both Create
 * overloads turn their input into a resource name relative to the assembly and replace
 * nested-class '+' separators with dots. They cache the localizer in a concurrent dictionary so
 * that repeated requests reuse it. The type-based cache key also includes the current UI culture,
 * while the base-name key does not. All localizers are built in the overridable
 * CreateCustomizableStringLocalizer.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;

using Melsano.Spa.Engine.Services;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.Localization
{
    /// <summary>
    /// A customizable version of <see cref="IStringLocalizerFactory"/> that enables usage of localization files
    /// provided by the customizable asset loader.
    ///
    /// Each created localizer also receives the default localizer (provided by embedded resources of the assembly).
    /// </summary>
    public class CustomizableStringLocalizerFactory : IStringLocalizerFactory
    {
        private readonly string resourcesRelativePath;
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        private readonly ResourceManagerStringLocalizerFactory resourceManagerStringLocalizerFactory;
        private readonly ILoggerFactory loggerFactory;
        /// <summary>
        /// One names cache is shared by every localizer this factory creates.
        /// </summary>
        private readonly IResourceNamesCache resourceNamesCache = new ResourceNamesCache();
        /// <summary>
        /// Entries are never removed, so each cached localizer and its resource cache live as long
        /// as the factory.
        /// </summary>
        private readonly ConcurrentDictionary<string, CustomizableStringLocalizer> localizerCache =
                           new ConcurrentDictionary<string, CustomizableStringLocalizer>();

        public CustomizableStringLocalizerFactory(
           ICustomizableAssetLoader customizableAssetLoader,
            ResourceManagerStringLocalizerFactory resourceManagerStringLocalizerFactory,
            ILoggerFactory loggerFactory)
        {
            this.customizableAssetLoader = customizableAssetLoader;
            this.resourceManagerStringLocalizerFactory = resourceManagerStringLocalizerFactory;
            resourcesRelativePath = string.Empty;
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public IStringLocalizer Create(Type resourceSource)
        {
            if (resourceSource == null)
            {
                throw new ArgumentNullException(nameof(resourceSource));
            }

            var typeInfo = resourceSource.GetTypeInfo();
            var assemblyName = resourceSource.Assembly.GetName().Name;
            // For assembly "Melsano.Signer.Site" and type
            // "Melsano.Signer.Site.Controllers.HomeController", the comparison fails and the
            // assembly prefix is trimmed, giving "Controllers.HomeController". A type declared
            // directly in a namespace equal to the assembly name keeps just its short name.
            var typeName = (assemblyName + "." + typeInfo.Name == typeInfo.FullName) ? typeInfo.Name : trimPrefix(typeInfo.FullName, assemblyName + ".");

            // Nested types have a FullName like "Outer+Inner". Converting it to "Outer.Inner"
            // gives the dotted form used in resource file names.
            typeName = tryFixInnerClassPath(typeName);

            // The default localizer is created on every call, cache hit or not, but it only
            // reaches a localizer on a cache miss.
            var defaultLocalizer = this.resourceManagerStringLocalizerFactory.Create(resourceSource);

            // Because the UI culture is part of the key, the same type gets a separate localizer,
            // with its own resource manager and cache, for each culture in which it is first
            // requested.
            return this.localizerCache.GetOrAdd(
                $"culture={CultureInfo.CurrentUICulture.Name}, typeName={typeName}",
                _ => this.CreateCustomizableStringLocalizer(typeName, defaultLocalizer));
        }

        public IStringLocalizer Create(string baseName, string location)
        {
            if (baseName == null)
            {
                throw new ArgumentNullException(nameof(baseName));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            var defaultLocalizer = this.resourceManagerStringLocalizerFactory.Create(baseName, location);

            return this.localizerCache.GetOrAdd(
                $"baseName={baseName},location={location}",
                _ =>
                {
                    // Loads the assembly named by location. If that fails, the exception escapes
                    // GetOrAdd and nothing is cached.
                    var assemblyName = new AssemblyName(location);
                    var assembly = Assembly.Load(assemblyName);
                    string resourceName = null;

                    // An empty base name is passed through unchanged, so its resource files get an
                    // empty prefix, such as ".pt-BR.resx".
                    if (baseName == string.Empty)
                    {
                        // We have no resource, we'll just use the empty base name
                        resourceName = baseName;
                        return this.CreateCustomizableStringLocalizer(resourceName, defaultLocalizer);
                    }

                    baseName = tryFixInnerClassPath(baseName);
                    // For base name "Melsano.Signer.Site.Resources.Shared" and location
                    // "Melsano.Signer.Site", the resource name becomes "Resources.Shared".
                    resourceName = trimPrefix(baseName, location + ".");

                    return this.CreateCustomizableStringLocalizer(resourceName, defaultLocalizer);
                });
        }

        /// <summary>
        /// Creates a customizable version of <see cref="IStringLocalizer"/> localized assets provided by the asset loader
        /// it holds as dependency.
        /// </summary>
        protected virtual CustomizableStringLocalizer CreateCustomizableStringLocalizer(string resourceName, IStringLocalizer defaultLocalizer)
        {
            // Each localizer gets its own resource manager, so cached resource sets are not shared
            // between localizers.
            var resourceManager = new CustomizableResourceManager(this.customizableAssetLoader, resourceName);
            var logger = this.loggerFactory.CreateLogger<CustomizableStringLocalizer>();

            return new CustomizableStringLocalizer(resourceManager, this.resourceNamesCache, defaultLocalizer, logger);
        }

        private static string trimPrefix(string name, string prefix)
        {
            // Uses ordinal comparison, so culture settings cannot affect whether the prefix
            // matches. Names without the prefix are returned unchanged.
            if (name.StartsWith(prefix, StringComparison.Ordinal))
            {
                return name.Substring(prefix.Length);
            }

            return name;
        }

        private string tryFixInnerClassPath(string path)
        {
            var fixedPath = path;

            if (path.Contains('+'.ToString()))
            {
                fixedPath = path.Replace('+', '.');
            }

            return fixedPath;
        }
    }
}
