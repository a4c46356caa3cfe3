/*
 * Enforces lifecycle rules for certificate notifications. UpdateStatusIfExpiredAsync moves an
 * overdue notification to ExpiredWithoutAction, unless it is already expired or closed.
 * EnsureNotExpiredOrCompleted rejects notifications in either final state. DiscardAsync runs both
 * in that order, then marks the notification Discarded.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Business;

public class CertificateNotificationService
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public CertificateNotificationService(
        AppDbContext dbContext,
        ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    public void EnsureNotExpiredOrCompleted(CertificateNotification certificateNotification)
    {
        if (certificateNotification.Status is CertificateNotificationStatus.ExpiredWithoutAction)
            throw exception.Api(ErrorCodes.NotificationExpiredWithoutAction);

        if (certificateNotification.Status is CertificateNotificationStatus.Closed)
            throw exception.Api(ErrorCodes.NotificationCompleted);
    }

    public async Task UpdateStatusIfExpiredAsync(CertificateNotification certificateNotification, bool saveChanges = true)
    {
        // A null expiration date means the notification never expires here. For example, expiry at
        // 10:00 checked at 10:05 with any status other than the two final ones becomes
        // ExpiredWithoutAction.
        if (certificateNotification.ExpirationDateUtc != null &&
            certificateNotification.ExpirationDateUtc.Value < DateTimeOffset.UtcNow)
        {
            // The comparison uses the stored StatusCode, encoded with EnumEncoding, against the
            // codes of the two final statuses.
            if (certificateNotification.StatusCode != EnumEncoding.GetCode(CertificateNotificationStatus.ExpiredWithoutAction) &&
                certificateNotification.StatusCode != EnumEncoding.GetCode(CertificateNotificationStatus.Closed))
            {
                certificateNotification.Status = CertificateNotificationStatus.ExpiredWithoutAction;
                if (saveChanges)
                    await dbContext.SaveChangesAsync();
            }
        }
    }

    public async Task DiscardAsync(CertificateNotification certificateNotification, bool saveChanges = true)
    {
        // The expiry refresh runs first so an overdue notification is refused by the check below
        // instead of being discarded. It is called with its default saveChanges of true.
        await UpdateStatusIfExpiredAsync(certificateNotification);
        EnsureNotExpiredOrCompleted(certificateNotification);

        certificateNotification.Status = CertificateNotificationStatus.Discarded;

        if (saveChanges)
            await dbContext.SaveChangesAsync();
    }
}
