using System;
using System.Security.Cryptography;
using System.Text;

namespace Grant.IdentityModel
{
    /// <summary>
    /// Hash helpers (SignInResult's cookie keys).
    /// </summary>
    public static class HashExtensions
    {
        /// <summary>
        /// Base64 of the SHA-256 of the UTF-8 string; empty for a null or empty input.
        /// </summary>
        public static string ToSha256(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
