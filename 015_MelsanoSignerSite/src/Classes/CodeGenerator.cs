using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Business.Util;

/// <summary>
/// Document keys: a key may be typed or printed with punctuation (dots, dashes); it is stored and
/// looked up without it, as the key of an uploaded file is when a document is created.
/// </summary>
public static class CodeGenerator
{
    // No look-alike characters (no 0/O, 1/I/L), so a printed key is typed back without mistakes.
    private const string KeyAlphabet = "23456789ABCDEFGHJKMNPQRSTUVWXYZ";
    private const int KeyLength = 20;

    public static string Parse(string key) => key.RemovePunctuation();

    /// <summary>
    /// A new document key: random characters, long enough that keys cannot be guessed (lookups by
    /// key are throttled besides).
    /// </summary>
    public static string Generate() => System.Security.Cryptography.RandomNumberGenerator.GetString(KeyAlphabet, KeyLength);
}
