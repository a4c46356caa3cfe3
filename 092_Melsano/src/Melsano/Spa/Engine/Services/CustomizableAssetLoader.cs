/*
 * Loads named assets such as logos or stylesheets and returns their bytes with a content type. The
 * lookup order is blob storage first, then embedded resources of the entry assembly, then those of
 * the engine assembly. Every result is cached per exact name for the lifetime of the loader,
 * including "not found" results. A single semaphore makes loads run one at a time. Blob storage is
 * resolved from a service scope that the loader creates itself and releases in Dispose. The
 * extension method turns a missing asset into an exception.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Services;

public class CustomizableAssetNotFoundException(string assetName) : Exception($"Customizable asset not found: {assetName}")
{
    public string AssetName { get; } = assetName;
}

public static class CustomizableAssetLoaderExtensions
{
    /// <summary>
    /// A missing asset is detected by a null Content and is reported as
    /// CustomizableAssetNotFoundException, carrying the name that was requested.
    /// </summary>
    public static async Task<(byte[] Content, string ContentType)> GetRequiredAssetAsync(this ICustomizableAssetLoader assetLoader, string name)
    {
        var result = await assetLoader.GetAssetAsync(name);
        if (result.Content is null)
            throw new CustomizableAssetNotFoundException(name);
        return result;
    }
}

internal class CustomizableAssetLoader<TBlobStorageFolders> : ICustomizableAssetLoader, IDisposable
{
    private readonly IServiceScope serviceScope;
    private readonly IBlobStorage<TBlobStorageFolders> blobStorage;
    private readonly IResourceLoader resourceLoader;
    private readonly IContentTypeProvider contentTypeProvider = new FileExtensionContentTypeProvider();
    private readonly ILogger<CustomizableAssetLoader<TBlobStorageFolders>> logger;
    private readonly Assembly engineAssembly = typeof(CustomizableAssetLoader<TBlobStorageFolders>).Assembly;

    public CustomizableAssetLoader(IServiceProvider serviceProvider, IResourceLoader resourceLoader, ILogger<CustomizableAssetLoader<TBlobStorageFolders>> logger)
    {
        // The loader owns this scope so that it can resolve blob storage through it. The scope
        // stays open until Dispose.
        serviceScope = serviceProvider.CreateScope();
        blobStorage = serviceScope.ServiceProvider.GetRequiredService<IBlobStorage<TBlobStorageFolders>>();
        this.resourceLoader = resourceLoader;
        this.logger = logger;
    }


    private class FileType(string extension, string contentType)
    {
        public string Extension { get; } = extension;
        public string ContentType { get; } = contentType;
    }
    
    
    
    
    /// <summary>
    /// List order sets priority for names without an extension. Within one source, "logo.png" beats
    /// "logo.svg" because png comes first.
    /// </summary>
    private static readonly List<FileType> KnownTypes =
    [
        new("png", "image/png"),
        new("svg", "image/svg+xml"),
        new("jpg", "image/jpeg"),
        new("gif", "image/gif"),
        new("tif", "image/tiff"),
        new("html", "text/html"),
        new("css", "text/css"),
        new("ico", "image/vnd.microsoft.icon"),
    ];

    /// <summary>
    /// This one semaphore serializes loads for all names, not one name at a time, while cache hits
    /// never wait on it.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new(1, 1);
    private readonly ConcurrentDictionary<string, (byte[]? Content, string? ContentType)> cache = new();

    public async Task<(byte[]? Content, string? ContentType)> GetAssetAsync(string name)
    {
        // Return immediately if cached
        if (cache.TryGetValue(name, out var value))
        {
            logger.LogTrace("Returned asset {AssetName} from cache (size: {AssetSize})", name, value.Content?.Length ?? 0);
            return value;
        }
        
        logger.LogTrace("Cache miss for asset {AssetName}", name);

        await semaphore.WaitAsync();
        try
        {
            // Don't load if another thread has done it while we were waiting
            if (cache.TryGetValue(name, out value))
            {
                logger.LogTrace("Returned asset {AssetName} from cache on second attempt (size: {AssetSize})", name, value.Content?.Length ?? 0);
                return value;
            }

            // Try to load asset by name, with or without extension
            value = await loadAssetAsync(name);
            // A (null, null) result is cached too, so a missing asset is never looked up again and
            // an asset added later stays unseen for this loader's lifetime.
            cache[name] = value;

            // Log outcome
            if (value.Content is not null)
                logger.LogDebug("Cached asset {AssetName} (size: {AssetSize}, contentType: {AssetContentType})", name, value.Content.Length, value.ContentType);
            else
                logger.LogDebug("Cached 'not found' response for asset {AssetName}", name);

            return value;
        }
        finally
        {
            semaphore.Release();
        }
    }

    private async Task<(byte[]? Content, string? ContentType)> loadAssetAsync(string name)
    // Priority: BlobStorageFolders.Assets/{name} > EntryAssembly/Assets/{name} > EngineAssembly/Assets/{name}
    {
        logger.LogInformation("Loading asset {AssetName}", name);

        // Any dot sends the name down this path, so "logo.v2" is looked up only as given and is
        // never tried with known extensions.
        if (name.Contains('.'))
        {
            // Try to load by name (including the extension)
            var content = await blobStorage.GetIfExistsAsync(CommonBlobStorageFolders.Assets.Cast<TBlobStorageFolders>(), name);
            logger.LogInformation(content is not null ? "Found custom asset {AssetName}" : "Asset {AssetName} not present in blob storage", name);
            if (content is null)
            {
                // This call passes no assembly argument, and its log line reports the entry
                // assembly.
                content = resourceLoader.GetFileIfExists($"Assets.{name}");
                logger.LogInformation(content is not null ? "Found embedded asset {AssetName} on entry assembly" : "Asset {AssetName} not present in embedded resources of entry assembly", name);
            }
            if (content is null)
            {
                content = resourceLoader.GetFileIfExists($"Assets.{name}", engineAssembly);
                logger.LogInformation(content is not null ? "Found embedded asset {AssetName} on Engine assembly" : "Asset {AssetName} not present in embedded resources of Engine assembly", name);
            }
            if (content is not null)
            {
                // The content type is inferred from the name's extension. When it is unknown, the
                // generic binary type is used instead.
                if (!contentTypeProvider.TryGetContentType(name, out var contentType))
                {
                    logger.LogWarning(EventIds.UnknownCustomizableAssetContentType, "Could not resolve content type of asset {AssetName} (returning generic content type)", name);
                    contentType = "application/octet-stream";
                }
                return (content, contentType);
            }
        }
        else
        {
            // Try to load with known extensions
            foreach (var type in KnownTypes)
            {
                var content = await blobStorage.GetIfExistsAsync(CommonBlobStorageFolders.Assets.Cast<TBlobStorageFolders>(), $"{name}.{type.Extension}");
                if (content is not null)
                {
                    logger.LogInformation("Found custom asset {AssetName} with extension {AssetExtension}", name, type.Extension);
                    return (content, type.ContentType);
                }
            }
            foreach (var type in KnownTypes)
            {
                var content = resourceLoader.GetFileIfExists($"Assets.{name}.{type.Extension}");
                if (content is not null)
                {
                    logger.LogInformation("Found embedded asset {AssetName} with extension {AssetExtension} on entry assembly", name, type.Extension);
                    return (content, type.ContentType);
                }
            }
            foreach (var type in KnownTypes)
            {
                var content = resourceLoader.GetFileIfExists($"Assets.{name}.{type.Extension}", engineAssembly);
                if (content is not null)
                {
                    logger.LogInformation("Found embedded asset {AssetName} with extension {AssetExtension} on Engine assembly", name, type.Extension);
                    return (content, type.ContentType);
                }
            }
        }
        // This is reached only when no source holds the asset. The caller then caches (null,
        // null).
        logger.LogWarning(EventIds.CustomizableAssetNotFound, "Asset " + name + " not found");
        return (null, null);
    }

    public void Dispose()
    {
        // Disposing the scope releases the blob storage instance that was resolved from it.
        serviceScope.Dispose();
    }
}
