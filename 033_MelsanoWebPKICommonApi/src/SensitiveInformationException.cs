/*
 * Keeps two messages apart: the sensitive text becomes the base Message along with the error code,
 * and the user-facing text goes into UserMessage once the base constructor has run.
 */
using System;

namespace Melsano.WebPki.CommonApi
{
    public class SensitiveInformationException : WebPkiException
    {
        public SensitiveInformationException(string userMessage, string sensitiveMessage, ErrorCodes code = ErrorCodes.Undefined)
            : base(sensitiveMessage, code)
        {
            this.UserMessage = userMessage;
        }

        public SensitiveInformationException(string userMessage, string sensitiveMessage, Exception innerException, ErrorCodes code = ErrorCodes.Undefined)
            : base(sensitiveMessage, innerException, code)
        {
            this.UserMessage = userMessage;
        }
    }
}
