/*
 * Exception for a failed Twilio send. It keeps the error code, HTTP status and raw reply, and
 * builds its message from a fixed text for each known code.
 */
using System;
using System.Net;

namespace Melsano.Commons.Sms.Providers
{
    internal class TwilioException : Exception
    {
        /// <summary>
        /// HttpStatusCode and HttpResponse expose the original reply; both are set only by the
        /// constructor.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; private set; }

        public TwilioErrorCodes ErrorCode { get; private set; }

        public string HttpResponse { get; private set; }

        public TwilioException(TwilioErrorCodes errorCode, HttpStatusCode httpStatusCode, string httpResponse) :
            base($"Twilio error {errorCode}: {getErrorMessage(errorCode)}")
        {
            ErrorCode = errorCode;
            HttpStatusCode = httpStatusCode;
            HttpResponse = httpResponse;
        }

        /// <summary>
        /// Maps each listed code to a fixed text; GenericError, Unknown and any unlisted integer
        /// fall to the default. For example, InvalidMobileNumber yields Twilio error
        /// InvalidMobileNumber: 'To' number is not a valid mobile number, and an unlisted 12345
        /// yields Twilio error 12345: (unknown error).
        /// </summary>
        private static string getErrorMessage(TwilioErrorCodes errorCode)
        {
            switch (errorCode)
            {
                case TwilioErrorCodes.FromPhoneNotProvided:
                    return "The source 'From' phone number is required to send an SMS";
                case TwilioErrorCodes.InvalidMobileNumber:
                    return "'To' number is not a valid mobile number";
                case TwilioErrorCodes.InvalidToPhoneNumber:
                    return "Invalid 'To' Phone Number";
                case TwilioErrorCodes.MessageMaximumSizeExceeded:
                    return "Maximum message body exceeds the 1600 character limit";
                case TwilioErrorCodes.MessageRateLimit:
                    return "SMS send rate limit exceeded";
                case TwilioErrorCodes.NumberNotReachable:
                    return "The 'To' phone number is not currently reachable via SMS";
                case TwilioErrorCodes.RequestRateLimitExceeded:
                    return "Request rate limit exceeded";
                case TwilioErrorCodes.ToPhoneNotProvided:
                    return "The destination 'To' phone number is required to send an SMS";
                default:
                    return "(unknown error)";
            }
        }
    }
}
