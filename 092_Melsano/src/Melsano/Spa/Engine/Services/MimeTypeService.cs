/*
 * Decides whether an upload's declared media type is accepted and whether its file name's
 * extension fits that type. The constructor reads the upload settings once and turns them into two
 * lower-cased sets: extra allowed types, and extension-to-type pairs. Both checks normalise the
 * type with EngineUtil.NormalizeMediaType and accept application/octet-stream outright. The
 * settings are consulted before the built-in extension table of FileExtensionContentTypeProvider.
 */
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Which declared media types uploads may have, and whether a file name's extension fits its media type.
/// </summary>
public class MimeTypeService : IMimeTypeService
{
    private readonly FileExtensionContentTypeProvider contentTypes = new();
    private readonly HashSet<string> additionalTypes;
    private readonly HashSet<(string Extension, string MimeType)> additionalMappings;

    public MimeTypeService(IOptions<UploadConfig> uploadConfig)
    {
        // The setting is a comma-separated list; empty entries are dropped and whitespace is
        // trimmed, and null gives no entries. For example, "image/x-foo, ,text/bar" gives two
        // entries.
        static IEnumerable<string> split(string? list) => (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        additionalTypes = new HashSet<string>(split(uploadConfig.Value.AdditionalAllowedMimeTypes).Select(t => t.ToLowerInvariant()));
        // Each entry has the form "ext=type" and is split at the first '='. Entries without '='
        // are dropped, a leading dot is removed, and both parts are lower-cased, so ".XYZ =
        // Text/Plain" becomes ("xyz", "text/plain").
        additionalMappings = split(uploadConfig.Value.AdditionalExtensionMimeTypeMappings).Select(p => p.Split('=', 2, StringSplitOptions.TrimEntries))
            .Where(p => p.Length == 2).Select(p => (p[0].TrimStart('.').ToLowerInvariant(), p[1].ToLowerInvariant())).ToHashSet();
    }

    /// <summary>
    /// Any well-formed media type the server knows an extension for, one the settings add, or a generic binary one.
    /// </summary>
    public bool IsAllowed(string mimeType)
    {
        var normalized = EngineUtil.NormalizeMediaType(mimeType);
        // A null from normalisation means not allowed. The built-in check searches every value of
        // the extension table, ignoring case.
        return normalized != null && (normalized == "application/octet-stream" || additionalTypes.Contains(normalized) || contentTypes.Mappings.Values.Contains(normalized, StringComparer.OrdinalIgnoreCase));
    }

    public bool IsFilenameExtensionValid(string mimeType, string filename)
    {
        var normalized = EngineUtil.NormalizeMediaType(mimeType);
        if (normalized == null)
        {
            return false;
        }
        if (normalized == "application/octet-stream")
        {
            return true;
        }
        // The file's extension, without its dot and lower-cased, is paired with the type. A name
        // with no extension gives an empty extension.
        if (additionalMappings.Contains((Path.GetExtension(filename).TrimStart('.').ToLowerInvariant(), normalized)))
        {
            return true;
        }
        // Otherwise the built-in table must map the extension to this exact type. For example,
        // "a.png" with "image/png" passes, "a.png" with "image/jpeg" fails, and an unknown
        // extension fails.
        return contentTypes.TryGetContentType(filename, out var byExtension) && string.Equals(byExtension, normalized, StringComparison.OrdinalIgnoreCase);
    }
}
