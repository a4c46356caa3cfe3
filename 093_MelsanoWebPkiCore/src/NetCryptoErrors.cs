/*
 * Holds HRESULT codes that Util.TryCreateMapped compares against Marshal.GetHRForException to turn
 * a CryptographicException into a WebPkiException error code.
 */
namespace Melsano.WebPkiCore
{
    // Reference for HResult codes:
    // https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.cryptographicexception.hresult
    internal static class NetCryptoErrors
    {
        /// <summary>
        /// unchecked is needed because these hex literals exceed int.MaxValue; the cast keeps the
        /// bits as the negative signed HRESULT.
        /// </summary>
        public static readonly int KeysetNotDefined = unchecked((int)0x80090019);
        public static readonly int BadKeyset = unchecked((int)0x80090016);
        public static readonly int NoKey = unchecked((int)0x8009000D);
        public static readonly int BadAlgorithmId = unchecked((int)0x80090008);
        public static readonly int BadProviderType = unchecked((int)0x80090014);
        public static readonly int BadProvider = unchecked((int)0x80090013);
    }
}
