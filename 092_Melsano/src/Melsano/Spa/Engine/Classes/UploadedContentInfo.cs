/*
 * Holds an uploaded content's optional length and digest, built from form fields.
 */
using System.Collections.Generic;

namespace Melsano.Spa.Engine.Classes
{
    public sealed record UploadedContentInfo(long? Length, string? Digest)
    {
        public static UploadedContentInfo FromFormDictionary(IDictionary<string, string> formDictionary)
        {
            // A missing or non-numeric length becomes a null Length, and a missing Digest stays
            // null.
            formDictionary.TryGetValue("length", out var length);
            formDictionary.TryGetValue("Digest", out var digest);

            return new UploadedContentInfo(
                long.TryParse(length, out var parsedLength) ? parsedLength : null,
                digest);
        }
    }
}
