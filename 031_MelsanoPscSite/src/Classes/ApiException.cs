/*
 * Binds the engine's generic API exception to this site's ErrorCodes, so callers need not name the
 * type argument.
 */
using Melsano.Psc.Api;
using Melsano.Spa.Engine;

namespace Melsano.Psc.Site.Classes;

public class ApiException: ApiException<ErrorCodes>
{
	public ApiException(ErrorCodes errorCode, string errorMessage, object? details = null, Exception? innerException = null) : base(errorCode, errorMessage, details, innerException)
	{
	}
}
