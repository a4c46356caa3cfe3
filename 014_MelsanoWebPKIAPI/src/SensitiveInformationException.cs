/*
 * Holds two messages: the base WebPkiException gets the detailed sensitive text and error code,
 * while UserMessage keeps a separate text for display. The second constructor also keeps an inner
 * exception, and the code defaults to Undefined when omitted.
 */
using System;

namespace Melsano.WebPKI.API
{
    public class SensitiveInformationException : WebPkiException {

        /// <summary>
        /// User-friendly exception message that doesn't contain sensitive information.
        /// </summary>
        public String UserMessage { get; set; }

        public SensitiveInformationException(String userMessage, String sensitiveMessage, ErrorCodes code = ErrorCodes.Undefined) : base(sensitiveMessage, code) {
            UserMessage = userMessage;
        }

        public SensitiveInformationException(String userMessage, String sensitiveMessage, Exception innerException, ErrorCodes code = ErrorCodes.Undefined) : base(sensitiveMessage, innerException, code)
        {
            UserMessage = userMessage;
        }
    }
}
