using Melsano.FaceTec.Api;
using System;

namespace Melsano.FaceTec.Client
{
    /// <summary>
    /// Thrown when the FaceTec api cannot be reached
    /// </summary>
    public class FaceTecApiUnreachableException : FaceTecApiException
    {
        /// <summary>
        /// Thrown only from FaceTecHttpClient.SendAsync, wrapping transport failures other than
        /// cancellation.
        /// </summary>
        internal FaceTecApiUnreachableException(Exception innerException) : base("FaceTec api is unreachable.", innerException) { }
    }
}
