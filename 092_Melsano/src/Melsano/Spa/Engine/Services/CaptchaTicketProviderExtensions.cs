/*
 * Reads the captcha ticket from a request header and checks it in three stages: present,
 * non-empty, then accepted by the provider. The first failed check throws an ApiException with its
 * own error code, and the ticket is returned only if all three pass.
 */
using Melsano.Spa.Api;
using System;
using System.Linq;

#nullable enable
namespace Melsano.Spa.Engine.Services
{
    public static class CaptchaTicketProviderExtensions
    {
        /// <summary>
        /// TErrorCodes only sets the type of the thrown ApiException, and the shared codes are cast
        /// into it.
        /// </summary>
        public static string EnsureValidHeader<TErrorCodes>(this ICaptchaTicketProvider provider, Microsoft.AspNetCore.Http.HttpRequest request)
        {
            // Validate the header is present
            if (!request.Headers.TryGetValue("X-Captcha-Ticket", out var captchaTicket))
            {
                throw new ApiException<TErrorCodes>(CommonErrorCodes.CaptchaTicketMissing.Cast<TErrorCodes>(), "The captcha ticket header is missing (X-Captcha-Ticket)");
            }

            // If the header is sent more than once, only its first value is checked and returned.
            var ticket = captchaTicket.First()!;

            // Validate the header is not empty
            if (String.IsNullOrEmpty(ticket))
            {
                throw new ApiException<TErrorCodes>(CommonErrorCodes.CaptchaTicketEmpty.Cast<TErrorCodes>(), "The captcha ticket header is empty");
            }

            // Validate the ticket through the provider implementation
            if (!provider.Validate(ticket))
            {
                throw new ApiException<TErrorCodes>(CommonErrorCodes.CaptchaInvalid.Cast<TErrorCodes>(), "Invalid captcha");
            }

            return ticket;
        }
    }
}
