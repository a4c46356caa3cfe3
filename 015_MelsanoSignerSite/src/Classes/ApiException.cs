/*
 * Binds the generic base API exception to ErrorCodes and passes the code, message, optional
 * details and inner exception to the base unchanged.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes;

public class ApiException : Spa.Engine.ApiException<ErrorCodes>
{
    public ApiException(ErrorCodes errorCode, string errorMessage, object details = null, Exception innerException = null)
        : base(errorCode, errorMessage, details, innerException)
    {

    }
}
