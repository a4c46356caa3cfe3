/*
 * Provides string helpers for cropping, removing whitespace and fuzzy comparison. Sanitizing
 * trims, collapses whitespace, strips diacritics and upper-cases the text, and the similarity
 * methods share one lazily created Levenshtein calculator. Null inputs are treated as empty
 * strings in comparisons.
 */
using System.Text.RegularExpressions;
using Melsano.Spa.Engine;

namespace System;

public static class StringExtensions {

    extension(string? s) {
        public string Crop(int maxLength, bool ellipsis = false) {
            // With an ellipsis the limit is raised to at least 3, so the slice below never gets a
            // negative length; Crop(5, true) on "abcdefgh" gives "ab...", five characters.
            maxLength = Math.Max(maxLength, ellipsis ? 3 : 0);

            if (string.IsNullOrEmpty(s) || s.Length <= maxLength) {
                return s;
            } else if (!ellipsis) {
                return s[..maxLength];
            } else {
                return s[..(maxLength - 3)] + "...";
            }
        }

        // Every run of whitespace is removed, including whitespace inside the string, not just at
        // its ends.
        public string? RemoveAllWhiteSpaces() => Regex.Replace(input: s, @"\s+", "");
    }

    extension(string? input) {
        public string SanitizeForComparison() {
            if (string.IsNullOrWhiteSpace(input)) {
                return string.Empty;
            }
            var trimmed = input.Trim();
            var normalizedSpacing = Regex.Replace(trimmed, @"\s+", " ");
            return normalizedSpacing.RemoveDiacritics().ToUpperInvariant();
        }

        // Similarity is 1 − distance/longer length, so it lies between 0 and 1; two empty inputs
        // count as identical. For "kitten" and "sitting", distance 3 over length 7 gives about
        // 0.571.
        public double GetLevenshteinSimilarityTo(string? other) {
            var a = input ?? string.Empty;
            var b = other ?? string.Empty;
            var maxLen = Math.Max(a.Length, b.Length);
            if (maxLen == 0) {
                return 1.0;
            }
            return 1.0 - (((double) levenshtein.Value.Distance(a, b)) / maxLen);
        }

        public double GetSanitizedSimilarityTo(string? other) => input.SanitizeForComparison().GetLevenshteinSimilarityTo(other.SanitizeForComparison());

        public int GetLevenshteinDistanceTo(string? other) {
            var a = input ?? string.Empty;
            var b = other ?? string.Empty;
            // The library returns the distance as a double, so it is rounded to an int here.
            return (int)Math.Round(levenshtein.Value.Distance(a, b));
        }
    }

    // https://en.wikipedia.org/wiki/Levenshtein_distance
    private static readonly Lazy<F23.StringSimilarity.Levenshtein> levenshtein = new Lazy<F23.StringSimilarity.Levenshtein>();
}
