/*
 * Helpers for reading a multipart/form-data body one section at a time. One checks the request's
 * content type, one extracts and bounds the boundary, and two tell the sections apart: a plain
 * field has neither filename nor filename*, while a file upload has at least one of them.
 */
using Microsoft.Net.Http.Headers;

namespace Melsano.Spa.Engine.Classes;

/// <summary>
/// Reading of multipart/form-data requests section by section.
/// </summary>
public static class MultipartRequestHelper
{
    /// <summary>
    /// The boundary of a multipart content type (Content-Type: multipart/form-data; boundary="----WebKitFormBoundary...").
    /// </summary>
    public static string GetBoundary(MediaTypeHeaderValue contentType, int lengthLimit)
    {
        // Quotes are removed first, so boundary="abc" and boundary=abc both give abc.
        var boundary = HeaderUtilities.RemoveQuotes(contentType.Boundary).Value;
        if (string.IsNullOrWhiteSpace(boundary))
        {
            throw new InvalidDataException("Missing content-type boundary.");
        }
        // Length is measured after quote removal: with a limit of 70, a 71-character boundary
        // throws.
        if (boundary.Length > lengthLimit)
        {
            throw new InvalidDataException($"Multipart boundary length limit {lengthLimit} exceeded.");
        }
        return boundary;
    }

    /// <summary>
    /// A case-insensitive substring test anywhere in the header, so "Multipart/Mixed" also passes.
    /// </summary>
    public static bool IsMultipartContentType(string? contentType)
        => !string.IsNullOrEmpty(contentType) && contentType.IndexOf("multipart/", StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>
    /// Content-Disposition: form-data; name="key"
    /// </summary>
    public static bool HasFormDataContentDisposition(ContentDispositionHeaderValue? contentDisposition)
        => contentDisposition != null
            && contentDisposition.DispositionType.Equals("form-data")
            && string.IsNullOrEmpty(contentDisposition.FileName.Value)
            && string.IsNullOrEmpty(contentDisposition.FileNameStar.Value);

    /// <summary>
    /// Content-Disposition: form-data; name="file"; filename="Misc 002.jpg"
    /// </summary>
    public static bool HasFileContentDisposition(ContentDispositionHeaderValue? contentDisposition)
        => contentDisposition != null
            && contentDisposition.DispositionType.Equals("form-data")
            && (!string.IsNullOrEmpty(contentDisposition.FileName.Value) || !string.IsNullOrEmpty(contentDisposition.FileNameStar.Value));
}
