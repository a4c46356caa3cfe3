/*
 * Builds ApiExceptions whose message is the localized text for an error code, optionally passed
 * through NameFormat with a details object, and throws one when an assertion fails.
 */
using System;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Error;
using Microsoft.Extensions.Localization;

namespace Melsano.Signer.Site.Business {

    public class ExceptionBuilder {
        private readonly IStringLocalizer<ErrorModelResource> errorLocalizer;

        public ExceptionBuilder(IStringLocalizer<ErrorModelResource> errorLocalizer) {
            this.errorLocalizer = errorLocalizer;
        }

        public ApiException Api(ErrorCodes code, object details = null) {
            // The enum member's name is the resource key, so renaming an ErrorCodes member needs a
            // matching resource entry.
            string message = errorLocalizer[code.ToString()].ToString();
            // Without details, the raw localized text is kept unformatted.
            if (details != null) message = message.NameFormat(details);
            return new ApiException(code, message, details, null);
        }

        public ApiException Api(Exception ex, ErrorCodes code, object details = null) {
            string message = errorLocalizer[code.ToString()].ToString();
            if (details != null) message = message.NameFormat(details);
            // The caught exception is passed on as the cause.
            return new ApiException(code, message, details, ex);
        }

        public void Assert(bool condition, ErrorCodes code, object details = null) {
            // The exception is built only when the condition is false.
            if (!condition) throw Api(code, details);
        }
    }
}
