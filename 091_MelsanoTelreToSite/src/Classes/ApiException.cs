using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// An exception to be thrown when a back-end operation wishes to return an error to API callers. 
    /// This type of exception has the intention of being caught by a global handler to be converted
    /// into a message for the client. The constructor allows specification of an arbitrary
    /// <see cref="Melsano.TelreTo.Api.ErrorModelV2.Code"/>. An exception of this type has HTTP Status 422 by default.
    /// </summary>
    /// <seealso cref="Melsano.Spa.Engine.ApiException{T}" />
    [Serializable]
    public class ApiException : Melsano.Spa.Engine.ApiException<ErrorCodesV2>
    {        
        /// <summary>
        /// An exception to be thrown when a back-end operation wishes to return an error to API callers. 
        /// This type of exception has the intention of being caught by a global handler to be converted
        /// into a message for the client. The constructor allows specification of an arbitrary
        /// <see cref="Melsano.TelreTo.Api.ErrorModelV2.Code"/>. An exception of this type has HTTP Status 422 by default.
        /// </summary>
        /// <param name="errorCode">The error code to be sent to the client</param>
        /// <param name="errorMessage">The error message to be sent to the client</param>
        /// <param name="innerException">An exception that lead to this one being thrown</param>
        /// <param name="details">Any object representing details of the error (set to null to ignore)</param>
        public ApiException(ErrorCodesV2 errorCode, string errorMessage, Exception innerException = null, object details = null)
            : base(errorCode, errorMessage, details, innerException)
        {
        }
    }
}
