/*
 * Request and response contracts for checking an issuer's one-time code against an order's ticket
 * and state, with failures typed by the enum below.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class ValidateIssuerOtpRequest
    {
        public string Ticket { get; set; }
        public string State { get; set; }
        public int OtpCode { get; set; }
    }

    public class ValidateIssuerOtpResponse : FailableResponse<ValidateIssuerOtpFailures>
    {
    }

    public enum ValidateIssuerOtpFailures
    {
        /// <summary>
        /// Values start at 1, so the default 0 names no failure.
        /// </summary>
        InvalidIssuerOtp = 1,
        OrderOtpSessionMismatch = 2
    }
}
