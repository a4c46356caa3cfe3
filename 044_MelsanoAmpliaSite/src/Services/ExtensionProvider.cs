/*
 * Maps MIME content types to file extensions, ignoring case. A few PKI and common types are set
 * first. ASP.NET Core's extension-to-type table is then inverted, adding a type only if it is not
 * yet present. As a result the preset entries win, and every other type keeps the first extension
 * met while enumerating.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace Melsano.Amplia.Site.Services;


public class ExtensionProvider
{
    private readonly IDictionary<string, string> mappings;


    public ExtensionProvider()
    {
        // See https://en.wikipedia.org/wiki/Internet_media_type 
        
        mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["application/pkix-attr-cert"] = ".ac",
            ["application/pkix-crl"] = ".crl",
            ["application/pdf"] = ".pdf",
            ["text/plain"] = ".txt",
            ["image/png"] = ".png",
            ["application/pkix-cert"] = ".cer",
            ["application/zip"] = ".zip",
        };

        foreach (var mime in new FileExtensionContentTypeProvider().Mappings) {
            string ext = mime.Key;
            string type = mime.Value;
            
            // Several extensions share a type, so later ones are skipped rather than overwriting
            // the first.
            if (!mappings.ContainsKey(type))
                mappings.Add(type, ext);
        }
    }


    public bool TryGetExtension(string contentType, out string extension)
    {
        return mappings.TryGetValue(contentType, out extension);
    }


    /// <summary>
    /// Unknown types give an empty string here, whereas GetRequiredExtension throws
    /// NotSupportedException.
    /// </summary>
    public string GetExtension(string contentType)
    {
        if (!TryGetExtension(contentType, out var extension))
            return "";

        return extension;
    }


    public string GetRequiredExtension(string contentType)
    {
        if (!TryGetExtension(contentType, out var extension))
            throw new NotSupportedException("Unsupported content type: " + contentType);

        return extension;
    }
}
