/*
 * Manages a user's devices, their pairings with certificates and Amplia OTP clients, and the
 * GrantID token keys stored on each device. At login, a device is either created or, when its
 * PlatformDeviceId is already known, stripped of its pairings and given new tokens. On each
 * request, the device is found from the X-Device-Id header and its metadata is refreshed. Device
 * and certificate deletions both end in DeletePairingsAsync, which deletes the remote OTP clients
 * before the local pairing rows. Several methods take a saveChanges flag, so callers can batch
 * their edits into a single SaveChangesAsync on the shared AppDbContext.
 */
using Grant.Id.Api;
using Grant.Id.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Pki;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Devices;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Error;
using Melsano.Psc.Site.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using OpenIddict.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Business
{
    public class DeviceService
    {
        readonly AppDbContext dbContext;
        readonly ExceptionBuilder exception;
        readonly DeviceRepository deviceRepository;
        readonly UserRepository userRepository;
        readonly IAmpliaCertificateManagementService certificateManagementService;
        readonly Grant.Id.Client.IGrantIdUserService grantIdUserService;
        readonly ILogger<DeviceService> logger;

        public DeviceService(AppDbContext dbContext, ExceptionBuilder exception, DeviceRepository deviceRepository, UserRepository userRepository, IAmpliaCertificateManagementService certificateManagementService, Grant.Id.Client.IGrantIdUserService grantIdUserService, ILogger<DeviceService> logger)
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.deviceRepository = deviceRepository;
            this.userRepository = userRepository;
            this.certificateManagementService = certificateManagementService;
            this.grantIdUserService = grantIdUserService;
            this.logger = logger;
        }

        /// <summary>
        /// Finds the device by PlatformDeviceId among the user's loaded devices. For a known
        /// device, the pairing removal is committed at once (saveChanges: true). The token swap and
        /// the LastUsedDate and PlatformVersion updates are then committed together by the final
        /// SaveChangesAsync.
        /// </summary>
        public async Task<Device> RegisterDeviceLoginAsync(string subject, DeviceData data, string accessTokenKey, string refreshTokenKey)
        {
            User user = await userRepository
                .SelectBySubjectWithDevicesAsync(subject);

            //Updating/registering device
            var device = user.Devices.Find(d => d.PlatformDeviceId == data.PlatformDeviceId);
            if (device == null)
            {
                // A new device gets its token keys at creation, so there is nothing to revoke. It
                // is persisted only by the SaveChangesAsync at the end of this method.
                device = await deviceRepository.CreateAsync(user.Id, data, accessTokenKey, refreshTokenKey, saveChanges: false);
            }
            else
            {
                //Remove all device pairings 
                //(otp cliends for mobile logins are reused, so old pairings must be removed to avoid inconsistencies)
                await this.DeleteDeviceOtpClientsAsync(device, saveChanges: true);

                //Update tokens info from last device login
                await this.UpdateTokensAsync(subject, device, accessTokenKey, refreshTokenKey, saveChanges: false);
            }
            // DateTime.Now is the server's local time, not UTC.
            device.LastUsedDate = DateTime.Now;
            device.PlatformVersion = data.PlatformVersion;

            await dbContext.SaveChangesAsync();
            return device;
        }

        /// <summary>
        /// A missing X-Device-Id header becomes an EmptyDeviceId API error. A header value that is
        /// not a GUID makes Guid.Parse throw a FormatException instead.
        /// </summary>
        public async Task<Device> EnsureValidDeviceAsync(HttpRequest request, User user, bool saveChanges = true)
        {
            if (!request.Headers.ContainsKey("X-Device-Id"))
            {
                throw exception.Api(ErrorCodes.EmptyDeviceId);
            }

            var deviceId = request.Headers["X-Device-Id"];
            // The lookup is scoped to user.Id, so a device id belonging to another user does not
            // resolve to that user's device here.
            var device = await deviceRepository.SelectUserDeviceByIdRequiredAsync(user.Id, Guid.Parse(deviceId));

            device.LastUsedDate = DateTime.Now;

            // Each optional header overwrites the stored value only when it is present; an absent
            // header leaves the earlier value. The raw header text is stored, so an
            // Accept-Language of "pt-BR,pt;q=0.9" is saved as-is.
            if (request.Headers.ContainsKey("X-Device-Version"))
                device.PlatformVersion = request.Headers["X-Device-Version"];

            if (request.Headers.ContainsKey(HeaderNames.AcceptLanguage))
                device.PreferredLanguageCode = request.Headers[HeaderNames.AcceptLanguage];

            if (request.Headers.ContainsKey("X-Firebase-CloudMessaging"))
                device.CloudMessagingToken = request.Headers["X-Firebase-CloudMessaging"];

            // Passing false leaves the tracked changes for the caller's own SaveChangesAsync.
            if (saveChanges)
                await dbContext.SaveChangesAsync();

            return device;
        }

        public async Task EnsureDeviceIsPairedWithOtpClientAsync(Device device, Guid otpClientId)
        {
            // Only the pairing row is checked; a missing pairing becomes an
            // OtpClientNotLinkedToDevice API error.
            bool isPaired = await deviceRepository.IsDevicePairedWithOtpClientAsync(device.Id, otpClientId);
            if (!isPaired)
            {
                throw exception.Api(ErrorCodes.OtpClientNotLinkedToDevice);
            }
        }

        /// <summary>
        /// Only FriendlyName changes, and a null value from the request is written as null.
        /// </summary>
        public async Task<Device> UpdateDeviceAsync(User user, Guid deviceId, DeviceUpdateData request)
        {
            var device = await deviceRepository.SelectUserDeviceByIdRequiredAsync(user.Id, deviceId);
            device.FriendlyName = request.FriendlyName;
            await dbContext.SaveChangesAsync();
            return device;
        }

        /// <summary>
        /// DeleteDeviceOtpClientsAsync runs with its default saveChanges true. The pairing
        /// deletions are therefore committed even when this call passes false; only the device
        /// removal waits for the caller.
        /// </summary>
        public async Task DeleteDeviceAsync(Device device, bool saveChanges = true)
        {
            //Delete otp clients from device
            await DeleteDeviceOtpClientsAsync(device);

            //Delete device
            dbContext.Remove(device);

            //Save changes to database
            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// The pairings are loaded from the repository by device id. Their OTP client ids are
        /// passed on as a deferred projection, which DeletePairingsAsync enumerates.
        /// </summary>
        public async Task DeleteDeviceOtpClientsAsync(Device device, bool saveChanges = true)
        {
            //Load device pairings
            var pairedDevices = await deviceRepository.SelectPairedCertificatesByDeviceIdAsync(device.Id);

            //Delete pairings and otpClients in Amplia
            var otpClientIds = pairedDevices.Select(p => p.OtpClientId);
            await DeletePairingsAsync(pairedDevices, otpClientIds, saveChanges);
        }

        /// <summary>
        /// Works only on the Pairings collections already loaded on the given devices, and keeps
        /// pairings with other certificates. ToList fixes the set before it is removed.
        /// </summary>
        public async Task DeletePairedDevicesByCertificateIdAsync(List<Device> devices, Guid certificateId, bool saveChanges = true)
        {
            //Identify pairings on target certificate
            var pairingsToDelete = devices
                .SelectMany(d => d.Pairings)
                .Where(p => p.CertificateId == certificateId)
                .ToList();

            var otpClientIds = pairingsToDelete.Select(p => p.OtpClientId);
            await DeletePairingsAsync(pairingsToDelete, otpClientIds, saveChanges);
        }


        /// <summary>
        /// If the remote deletion throws anything other than the not-found error, RemoveRange is
        /// never reached, so the local pairings survive. Null or empty ids skip the remote call,
        /// but the pairings are still removed.
        /// </summary>
        public async Task DeletePairingsAsync(IEnumerable<PairedDevice> pairings, IEnumerable<Guid> otpClientIds, bool saveChanges = true)
        {
            //Delete other clients first
            if (otpClientIds != null && otpClientIds.Any())
            {
                await TryToDeleteOtpClientsAsync(otpClientIds);
            }

            //Delete pairings only when above otp client deletion succeeds 
            dbContext.RemoveRange(pairings);

            //Save changes to database
            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// A not-found error from Amplia counts as success and is logged as a warning. Every other
        /// exception reaches the caller.
        /// </summary>
        public async Task TryToDeleteOtpClientsAsync(IEnumerable<Guid> otpClientIds)
        {
            try
            {
                //Delete Amplia OtpClients
                await certificateManagementService.DeleteOtpClientsAsync(otpClientIds);
            }
            catch (Melsano.Amplia.Client.AmpliaException ex) when (ex.Code == Melsano.Amplia.Api.ErrorCodes.OtpClientNotFound)
            {
                //Accepted exeption: another transaction already deleted these OTPClients...
                logger.LogWarning(
                    EventIds.OtpClientAlreadyDeleted,
                    ex,
                    "OtpClients to be deleted were not found on Amplia");
            }
        }

        /// <summary>
        /// Each non-null key is revoked and then cleared. If the refresh-token revocation throws,
        /// the access key has already been cleared in memory but is not saved, and the refresh key
        /// stays as it was.
        /// </summary>
        public async Task RevokeTokensAsync(string subject, Device device, bool saveChanges = true)
        {
            if (device.AccessTokenKey != null)
            {
                await TryToRevokeGrantIdTokenAsync(subject, device.AccessTokenKey);
                device.AccessTokenKey = null;
            }
            if (device.RefreshTokenKey != null)
            {
                await TryToRevokeGrantIdTokenAsync(subject, device.RefreshTokenKey);
                device.RefreshTokenKey = null;
            }

            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// A token the GrantID service no longer knows is treated as revoked. Other API errors
        /// reach the caller.
        /// </summary>
        public async Task TryToRevokeGrantIdTokenAsync(string subject, string tokenKey)
        {
            try
            {
                await grantIdUserService.RevokeTokenAsync(subject, tokenKey);
            }
            catch (GrantIdApiException ex) when (ex.Code == ErrorCode.Token_NotFound)
            {
                //Accepted exception: another transaction already revogued this token
                logger.LogWarning(
                    EventIds.GrantIdTokenAlreadyRevoked,
                    ex,
                    "Failed to revoke GrantID token, token was not found");
            }
        }

        /// <summary>
        /// Revocation runs with saveChanges false, so the cleared keys and the new keys are
        /// committed in one step. A failed revocation throws before the new keys are assigned.
        /// </summary>
        public async Task UpdateTokensAsync(string subject, Device device, string newAccessTokenKey, string newRefreshTokenKey, bool saveChanges = true)
        {
            //Revoke tokens
            await RevokeTokensAsync(subject, device, saveChanges: false);

            //Update and save new tokens
            device.AccessTokenKey = newAccessTokenKey;
            device.RefreshTokenKey = newRefreshTokenKey;

            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }
    }
}
