/*
 * Unprotects externally supplied payloads and turns a CryptographicException from a payload that
 * fails to unprotect into a caller-chosen exception. The first overload defaults to an
 * ApiException with BadCredentials and "Bad state"; the second takes a builder.
 */
using Melsano.Psc.Api;
using Microsoft.AspNetCore.DataProtection;

namespace Melsano.Psc.Site.Classes;

public static class DataProtectorExtensions
{
	public static string UnprotectExternal(this IDataProtector dataProtector, string protectedData, ErrorCodes? errorCode = null, string? errorMessage = null)
	{
		// The caught exception is handed on to the ApiException constructor.
		return UnprotectExternal(dataProtector, protectedData, ex => new ApiException(errorCode ?? ErrorCodes.BadCredentials, errorMessage ?? "Bad state", ex));
	}

	public static string UnprotectExternal(this IDataProtector dataProtector, string protectedData, Func<Exception, Exception> exceptionBuilder)
	{
		try {
			return dataProtector.Unprotect(protectedData);
		} catch (System.Security.Cryptography.CryptographicException ex) {
			throw exceptionBuilder(ex);
		}
	}
}
