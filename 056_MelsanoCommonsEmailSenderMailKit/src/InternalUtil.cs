/*
 * Helpers for certificate thumbprint checks: they choose a hash algorithm from a digest length and
 * render bytes as lowercase hex.
 */
using System.Security.Cryptography;

namespace Melsano.Commons.EmailSender.MailKit;

internal static class InternalUtil
{
    public static HashAlgorithm GetHashAlgorithmByLength(int byteLength)
        => byteLength switch
        {
            20 => SHA1.Create(),
            32 => SHA256.Create(),
            48 => SHA384.Create(),
            64 => SHA512.Create(),
            _ => throw new NotSupportedException($"Unsupported hash length: {byteLength}")
        };

    /// <summary>
    /// Each byte becomes two lowercase hex digits, so 32 bytes give 64 characters.
    /// </summary>
    public static string ConvertToHexString(byte[] content)
        => string.Join("", content.Select(b => b.ToString("x2")));
}
