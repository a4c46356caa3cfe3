/*
 * An exception for a RAS error reply that keeps the parsed body and exposes its code as a
 * RasErrorCodes value, which the services match in exception filters.
 */
using Melsano.AmpliaRegNg.Site.Services.Ascertia.Models;
using System;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia
{
    public class RasClientException : Exception
    {
        public RasErrorCodes RasErrorCode { get; set; }
        public ErrorResponse ErrorResponse { get; set; }
        public RasClientException(ErrorResponse errorResponse, Exception innerException = null) : base($"RAS Error {errorResponse.Error}: {errorResponse.ErrorDescription}", innerException)
        {
            this.ErrorResponse = errorResponse;
            // A non-numeric or missing code casts to the enum default, that is 0. A number with no
            // named member is still stored as that raw value.
            this.RasErrorCode = errorResponse.TryGetErrorCode(out var errorCode) ? (RasErrorCodes)errorCode : default;
        }
    }
}
