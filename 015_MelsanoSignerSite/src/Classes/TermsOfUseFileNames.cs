namespace Melsano.Signer.Site.Classes;

public static class TermsOfUseFileNames {
    /// <summary>Filename for the raw terms content of a version (e.g. <c>terms-v3.pdf</c>).</summary>
    public static string ForVersion(int versionId)
        => $"terms-v{versionId}.pdf";

    /// <summary>
    /// Filename for the signed terms of (version, user), with a slug derived from the user's name
    /// (e.g. <c>terms-v3-jane-doe.pdf</c>). Falls back to <see cref="ForVersion"/> when the
    /// user has no name to slug.
    /// </summary>
    public static string ForSignedTerms(int versionId, string userName) {
        string slug = buildSlug(userName);
        return slug != null ? $"terms-v{versionId}-{slug}.pdf" : ForVersion(versionId);
    }

    private static string buildSlug(string userName) {
        var ascii = userName.NormalizeForSearch();
        if (ascii == null)
            return null;

        string[] words = ascii.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A null or all-space name yields no words, so the caller falls back to the version-only
        // name.
        if (words.Length == 0)
            return null;

        // Middle words are dropped: jane, maria, doe gives jane-doe.
        string slug = words.Length == 1
            ? words[0]
            : $"{words[0]}-{words[^1]}";

        return slug.Truncate(60);
    }
}
