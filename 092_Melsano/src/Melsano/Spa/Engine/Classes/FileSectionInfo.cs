/*
 * Carries a file section's name and declared content type, and reports whether that type, once
 * normalized, names something other than generic binary.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.Classes;

public sealed record FileSectionInfo(string FileName, string ContentType)
{
    public static FileSectionInfo FromFileModel(FileModel fileModel)
    {
        return new FileSectionInfo(fileModel.Name, fileModel.ContentType);
    }

    /// <summary>
    /// Returns false for a blank normalized type and for application/octet-stream, compared
    /// case-insensitively; mediaType is set in both cases.
    /// </summary>
    public bool NamesAnActualType(out string? mediaType)
    {
        mediaType = EngineUtil.NormalizeMediaType(ContentType);
        if (!string.IsNullOrWhiteSpace(mediaType))
        {
            return !string.Equals(mediaType, "application/octet-stream", StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }
}
