/*
 * Unprotects payloads that come from outside, turning cryptographic failures from tampered,
 * foreign or expired data into an API error or a false result.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Microsoft.AspNetCore.DataProtection;
using System.Security.Cryptography;

namespace Melsano.AmpliaRegNg.Site
{
    public static class DataProtectorExtensions
    {
        /// <summary>
        /// Calls dataProtector.Unprotect(protectedData) and throws an ApiException in case of invalid protectedData
        /// </summary>
        public static string UnprotectExternal(this IDataProtector dataProtector, string protectedData, ErrorCodes? errorCode = null, string errorMessage = null)
        {
            try
            {
                return dataProtector.Unprotect(protectedData);
            }
            catch (CryptographicException ex)
            {
                // Without arguments, the error code defaults to ARGUMENT_ERROR with the message
                // "Bad state"; the original exception is kept as the inner exception.
                throw new ApiException(errorCode ?? ErrorCodes.ARGUMENT_ERROR, errorMessage ?? "Bad state", ex);
            }
        }

        /// <summary>
        /// Tries calling dataProtector.Unprotect(protectedData), returning false in case of invalid protectedData
        /// </summary>
        public static bool TryUnprotectExternal(this IDataProtector dataProtector, string protectedData, out string unprotectedData)
        {
            // Only CryptographicException is absorbed; exceptions of other types propagate
            // unchanged.
            try
            {
                unprotectedData = dataProtector.Unprotect(protectedData);
                return true;
            }
            catch (CryptographicException)
            {
                // The out value is null whenever the method returns false.
                unprotectedData = null;
                return false;
            }
        }
    }
}
