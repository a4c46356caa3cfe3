/*
 * Loads the front end's translation JSON for one language. It reads the engine's own embedded file
 * and, when the host application is a different assembly, that application's file of the same
 * name. The application's file is merged over the engine's file, so a key defined in both takes
 * the application's value.
 */
using Newtonsoft.Json.Linq;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// The front end's translation file for a language: the engine's embedded "i18n.{lang}.json" merged with the host
/// application's file of the same name, whose entries win.
/// </summary>
public class TranslationFileProvider : ITranslationFileProvider
{
    private readonly IResourceLoader resourceLoader;
    private readonly ApplicationManager applicationManager;

    public TranslationFileProvider(IResourceLoader resourceLoader, ApplicationManager applicationManager)
    {
        this.resourceLoader = resourceLoader;
        this.applicationManager = applicationManager;
    }

    public Task<JObject?> GetTranslationFileAsync(string lang)
    {
        // Only letters, digits and hyphens are accepted, so a value such as "en_US" or "../x"
        // returns null before any file name is built.
        if (string.IsNullOrEmpty(lang) || !lang.All(c => char.IsLetterOrDigit(c) || c == '-'))
        {
            return Task.FromResult<JObject?>(null);
        }
        var fileName = $"i18n.{lang}.json";
        var engine = resourceLoader.GetJsonFromFileIfExists(fileName, typeof(TranslationFileProvider).Assembly);
        // When the host application is the engine assembly itself, there is no second file to
        // read, and the file is not merged into itself.
        var app = applicationManager.AppAssembly == typeof(TranslationFileProvider).Assembly ? null : resourceLoader.GetJsonFromFileIfExists(fileName, applicationManager.AppAssembly);
        // With no engine file, the application's file, which may also be null, is returned as it
        // is.
        if (engine == null)
        {
            return Task.FromResult(app);
        }
        if (app != null)
        {
            // Replace makes an application array take the place of the engine's array instead of
            // being concatenated with it.
            engine.Merge(app, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        }
        return Task.FromResult<JObject?>(engine);
    }
}
