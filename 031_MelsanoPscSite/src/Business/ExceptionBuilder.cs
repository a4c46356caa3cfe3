/*
 * Builds ApiException instances for an ErrorCodes value. The message is the localized text stored
 * under the code's enum name, optionally formatted with a details object. The second overload also
 * carries an inner exception.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Error;
using Melsano.Psc.Site.Services;
using Microsoft.Extensions.Localization;
using System;
using System.Buffers.Text;
using static System.Net.WebRequestMethods;

namespace Melsano.Psc.Site.Business
{
    public class ExceptionBuilder
    {
        readonly IStringLocalizer<ErrorModelResource> errorLocalizer;

        public ExceptionBuilder(
            IStringLocalizer<ErrorModelResource> errorLocalizer)
        {
            this.errorLocalizer = errorLocalizer;
        }

        public ApiException Api(ErrorCodes code, object details = null)
        {
            // The resource key is the enum name, so ErrorCodes.InvalidCertificate looks up
            // "InvalidCertificate".
            string message = errorLocalizer[code.ToString()];
            if (details != null)
            {
                // Details such as new { OrderUnlocksOn = ... } from IssueService fill the message
                // through NameFormat and are also kept on the exception.
                message = message.NameFormat(details);
            }

            return new ApiException(code, message, details, null);
        }

        public ApiException Api(Exception ex, ErrorCodes code, object details = null)
        {
            string message = errorLocalizer[code.ToString()];
            if (details != null)
            {
                message = message.NameFormat(details);
            }

            return new ApiException(code, message, details, ex);
        }
    }
}
