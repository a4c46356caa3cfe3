/*
 * Truncates a string to at most maxLength characters, throwing when the string is null.
 */
namespace System;

public static class StringExtensions
{
    public static string Crop(this string s, int maxLength)
    {
        if (s == null)
            throw new ArgumentNullException(nameof(s));

        return s.Length > maxLength ? s.Substring(0, maxLength) : s;
    }
}
