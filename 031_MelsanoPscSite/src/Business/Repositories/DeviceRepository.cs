/*
 * Creates devices and their certificate pairings and answers lookups about them through
 * AppDbContext. Its writes take the same saveChanges flag as the certificate repository, so both
 * can be staged in one unit of work. Lookups are scoped either to a user or to a device.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Devices;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Microsoft.EntityFrameworkCore;
using System.Linq;


namespace Melsano.Psc.Site.Business.Repositories;

public class DeviceRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public DeviceRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    public async Task<Device> CreateAsync(Guid userId, DeviceData data, string accessTokenKey, string refreshTokenKey, bool saveChanges = true)
    {
        // Takes a random Guid as Id, and the FriendlyName starts as a copy of Name. LastUsedDate
        // is set to the creation time, and both token keys are stored as given.
        var device = new Device
        {
            Id = Guid.NewGuid(),
            UserId = userId,
            Platform = data.Platform,
            PlatformVersion = data.PlatformVersion,
            PlatformDeviceId = data.PlatformDeviceId,
            Name = data.Name,
            FriendlyName = data.Name,
            LastUsedDate = DateTimeOffset.Now,
            AccessTokenKey = accessTokenKey,
            RefreshTokenKey = refreshTokenKey
        };
        dbContext.Devices.Add(device);

        if (saveChanges)
            await dbContext.SaveChangesAsync();

        return device;
    }

    /// <summary>
    /// Adds a new pairing row on each call, with DatePaired set to the local current time. It does
    /// not look for an existing pairing of the same device and certificate.
    /// </summary>
    public async Task<PairedDevice> PairWithCertificateAsync(Guid deviceId, Guid certificateId, Guid otpClientId, bool saveChanges = true)
    {
        var pairing = new PairedDevice
        {
            Id = Guid.NewGuid(),
            DeviceId = deviceId,
            CertificateId = certificateId,
            OtpClientId = otpClientId,
            DatePaired = DateTimeOffset.Now
        };
        dbContext.PairedDevices.Add(pairing);

        if (saveChanges)
            await dbContext.SaveChangesAsync();

        return pairing;
    }

    public async Task<Device> SelectUserDeviceByIdAsync(Guid userId, Guid deviceId)
    {
        var query = dbContext.Devices.AsQueryable();
        // Filters on owner and Id together, so a device that exists but belongs to another user
        // yields null.
        query = query.Where(d => d.UserId == userId && d.Id == deviceId);

        var device = await query.FirstOrDefaultAsync();

        return device;
    }

    public async Task<Device> SelectUserDeviceByIdRequiredAsync(Guid userId, Guid deviceId)
    {
        var device = await SelectUserDeviceByIdAsync(userId, deviceId);

        return device ?? throw exception.Api(ErrorCodes.DeviceNotFound);
    }

    /// <summary>
    /// Returns only the pairing rows; the Certificate navigation is not included here.
    /// </summary>
    public async Task<List<PairedDevice>> SelectPairedCertificatesByDeviceIdAsync(Guid deviceId)
    {
        var query = dbContext.PairedDevices.AsQueryable();
        query = query.Where(p => p.DeviceId == deviceId);

        var pairedCertificates = await query.ToListAsync();

        return pairedCertificates;
    }

    public async Task<List<Device>> SelectByUserIdWithPairedCertificatesAsync(Guid userId)
    {
        // Loads each device's pairings and the certificate on each pairing in one query.
        var query = dbContext.Devices
            .Include(d => d.Pairings)
                .ThenInclude(p => p.Certificate)
            .Where(d => d.UserId == userId);

        return await query.ToListAsync();
    }

    public async Task<bool> IsDevicePairedWithOtpClientAsync(Guid deviceId, Guid otpClientId)
    {
        // True when at least one pairing of this device uses the given OTP client, whatever
        // certificate that pairing names.
        bool paired = await dbContext.PairedDevices
            .AsQueryable()
            .Where(p => p.DeviceId == deviceId)
            .AnyAsync(p => p.OtpClientId == otpClientId);
            

        return paired;
    }
}
