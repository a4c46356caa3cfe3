/*
 * Loads the built-in translation JSON for a language and, when customizable translation files are
 * enabled in the general config, deep-merges a custom asset named "i18n.{lang}.json" over it, so
 * custom keys override or extend the defaults. The asset loader returns raw bytes, which are
 * parsed as UTF-8 JSON into a JObject. A missing asset leaves the defaults unchanged.
 */
using System.Text;

using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Services;

using Microsoft.Extensions.Options;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melsano.Signer.Site.Services.Localization
{
    public class CustomTranslationFileProvider : ITranslationFileProvider
    {
        private readonly IOptions<AppGeneralConfig> generalConfig;
        private readonly TranslationFileProvider translationFileProvider;
        private readonly ICustomizableAssetLoader customizableAssetLoader;

        public CustomTranslationFileProvider(
            IOptions<AppGeneralConfig> generalConfig,
            TranslationFileProvider translationFileProvider,
            ICustomizableAssetLoader customizableAssetLoader)
        {
            this.generalConfig = generalConfig;
            this.translationFileProvider = translationFileProvider;
            this.customizableAssetLoader = customizableAssetLoader;
        }

        public async Task<JObject> GetTranslationFileAsync(string lang)
        {
            // The default file is fetched before the config check. It is returned as is when
            // customization is off and serves as the merge target otherwise.
            var defaultTranslation = await this.translationFileProvider.GetTranslationFileAsync(lang);

            if (!this.generalConfig.Value.EnableCustomizableTranslationFiles)
            {
                return defaultTranslation;
            }

            var customizableAssetJsonObject = await this.getJsonFromAssetAsync($"i18n.{lang}.json");

            if (customizableAssetJsonObject != null)
            {
                // Merge changes the default object in place. Nested objects merge key by key and
                // matching values are replaced. Arrays are replaced whole rather than combined, so
                // a custom array of 2 items overrides a default array of 5.
                defaultTranslation.Merge(customizableAssetJsonObject, new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Replace,
                });
            }

            return defaultTranslation;
        }

        private async Task<JObject> getJsonFromAssetAsync(string assetName)
        {
            (var assetRaw, _) = await this.customizableAssetLoader.GetAssetAsync(assetName);

            if (assetRaw != null)
            {
                using var memoryStream = new MemoryStream(assetRaw);

                using var reader = new StreamReader(memoryStream, Encoding.UTF8);
                using var jsonLangFile = new JsonTextReader(reader);

                // The cast assumes the asset's root is a JSON object. A root array or scalar makes
                // it throw InvalidCastException.
                return (JObject)JToken.ReadFrom(jsonLangFile);
            }

            // Null tells the caller that there is no custom asset, and the caller then skips the
            // merge.
            return null;
        }
    }
}
