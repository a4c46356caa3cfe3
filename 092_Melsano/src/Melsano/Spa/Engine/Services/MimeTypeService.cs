using Microsoft.AspNetCore.StaticFiles;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Which declared media types uploads may have, and whether a file name's extension fits its media type.
/// </summary>
public class MimeTypeService : IMimeTypeService
{
    private readonly FileExtensionContentTypeProvider contentTypes = new();

    /// <summary>
    /// Any well-formed media type the server knows an extension for, or a generic binary one.
    /// </summary>
    public bool IsAllowed(string mimeType)
    {
        var normalized = EngineUtil.NormalizeMediaType(mimeType);
        return normalized != null && (normalized == "application/octet-stream" || contentTypes.Mappings.Values.Contains(normalized, StringComparer.OrdinalIgnoreCase));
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
        return contentTypes.TryGetContentType(filename, out var byExtension) && string.Equals(byExtension, normalized, StringComparison.OrdinalIgnoreCase);
    }
}
