/*
 * Authenticates a request by its device, using an optional "Device-Token" header. The token is
 * unprotected, deserialized and checked for expiry. The device it names is then loaded and must
 * have Valid status. On success the current user principal is marked as an authorized device for
 * the device's registration authority. A request without the header passes on unauthenticated,
 * while a bad token, expired token or inactive device ends in an ApiException before the next
 * middleware runs.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Devices;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;

namespace Melsano.AmpliaRegNg.Site.Authentication
{
    public class DeviceTokenAuthenticationMiddleware : IMiddleware
    {
        private readonly IDataProtectionProvider dataProtectionProvider;
        private readonly DeviceRepository deviceRepository;
        private readonly RequestContext requestContext;
        private readonly ITimeProvider timeProvider;

        public DeviceTokenAuthenticationMiddleware(
            IDataProtectionProvider dataProtectionProvider,
            DeviceRepository deviceRepository,
            RequestContext requestContext,
            ITimeProvider timeProvider)
        {
            this.dataProtectionProvider = dataProtectionProvider;
            this.deviceRepository = deviceRepository;
            this.requestContext = requestContext;
            this.timeProvider = timeProvider;
        }

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            // A null result means no token was sent, so the principal is left untouched.
            if (await checkDeviceTokenAsync(context) is { } device)
            {
                context.User.SetAuthorizedDevice(device.Id, device.RegistrationAgent.RegistrationAuthorityId);
            }

            // Reached with or without a device identity, so authorization later in the pipeline
            // decides what an unauthenticated request may do.
            await next.Invoke(context);
        }

        private async Task<Device> checkDeviceTokenAsync(HttpContext context)
        {
            // A missing header and a header present with no values are treated the same: no device
            // authentication at all.
            if (!context.Request.Headers.TryGetValue("Device-Token", out var headers) || !headers.Any())
            {
                return null;
            }

            // Only the first header value is read; any extra values are ignored.
            var tokenSerialized = dataProtectionProvider.CreateProtector(DataProtectionPurposes.DeviceAuthenticationTokenProtection)
                .UnprotectExternal(headers.First(), ErrorCodes.InvalidDeviceToken, "Invalid device token");
            var token = DeviceToken.Deserialize(tokenSerialized);
            // Strictly earlier than now counts as expired, so a token whose expiry equals the
            // current time is still accepted.
            if (token.ExpiresOn < timeProvider.Now)
            {
                throw new ApiException(ErrorCodes.DeviceTokenExpired, "Device token is expired");
            }

            var device = await deviceRepository.GetRequiredAsync(token.DeviceId);
            // Any status other than Valid is rejected, whatever the token says.
            if (device.Status != DeviceStatus.Valid)
            {
                throw new ApiException(ErrorCodes.InvalidDeviceAccess, "Device access is disabled or suspended");
            }

            return device;
        }
    }
}
