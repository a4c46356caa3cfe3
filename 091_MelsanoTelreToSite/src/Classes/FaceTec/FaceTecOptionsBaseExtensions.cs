using Melsano.FaceTec.Client;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public static class FaceTecOptionsBaseExtensions
    {
        private const string PemBeginMarker = "-----BEGIN PUBLIC KEY-----";
        private const string PemEndMarker = "-----END PUBLIC KEY-----";

        public static bool HasPublicFaceScanEncryptionKey(this FaceTecOptionsBase options)
        {
            // The key is trimmed first, so a value of only whitespace counts as no key.
            return !String.IsNullOrEmpty(getRawPublicFaceScanEncryptionKey(options));
        }

        /// <summary>
        /// Gets the PEM-encoded public key.
        /// Handles the cases where either PEM format or Base64 format are passed in the options.
        /// </summary>
        /// <returns>The public key in PEM format</returns>
        public static string GetPublicFaceScanEncryptionKey(this FaceTecOptionsBase options)
        {
            var keyBytes = GetPublicFaceScanEncryptionKeyBytes(options);
            if (keyBytes == null || keyBytes.Length == 0) return null;
            // InsertLineBreaks wraps the Base64 text every 76 characters, giving a multi-line PEM
            // body.
            return PemBeginMarker + Environment.NewLine + Convert.ToBase64String(keyBytes, Base64FormattingOptions.InsertLineBreaks) + Environment.NewLine + PemEndMarker;
        }

        /// <summary>
        /// Gets the PEM data decoded into an array of bytes
        /// </summary>
        public static byte[] GetPublicFaceScanEncryptionKeyBytes(this FaceTecOptionsBase options)
        {
            var key = getRawPublicFaceScanEncryptionKey(options);
            if (String.IsNullOrEmpty(key)) return null;

            // If key is PEM, extract PEM contents and decode them
            if (key.Contains(PemBeginMarker))
            {
                // A PEM key is decoded directly, and its marker lines are removed.
                return FaceTecInternalUtils.DecodePem(key);
            }

            byte[] keyDecoded;
            try
            {
                // Decode the base64 string
                keyDecoded = Convert.FromBase64String(key);
            }
            catch
            {
                // The thrown message includes the raw configured key text.
                throw new Exception("PublicFaceScanEncryptionKey is neither in PEM nor Base64 format: '" + key + "'");
            }

            // Try to decode the result again
            try
            {
                // Handles a Base64 string whose content is itself a PEM document, which is
                // unwrapped a second time.
                var keyDecodedTwice = Encoding.ASCII.GetString(keyDecoded);

                // Has PEM contents, decode them
                if (keyDecodedTwice.Contains(PemBeginMarker)) return FaceTecInternalUtils.DecodePem(keyDecodedTwice);

            }
            catch
            {
                // Not a valid ASCII string, just return the first decoded bytes
                return keyDecoded;
            }

            // ASCII decoding succesful but doesn't have PEM contents either, return the first decoded bytes
            return keyDecoded;
        }

        static string getRawPublicFaceScanEncryptionKey(FaceTecOptionsBase options)
        {
            // Null options values stay null. Surrounding whitespace is removed before any format
            // checks.
            return options.PublicFaceScanEncryptionKey?.Trim();
        }
    }
}
