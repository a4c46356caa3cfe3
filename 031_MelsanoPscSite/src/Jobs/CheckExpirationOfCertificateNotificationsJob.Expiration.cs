using Melsano.Psc.Api;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Psc.Site.Jobs;

public partial class CheckExpirationOfCertificateNotificationsJob {

    /// <summary>
    /// Notifications past their expiration that are not yet expired or closed (the states
    /// UpdateStatusIfExpiredAsync leaves alone), oldest expiration first, at most one batch.
    /// </summary>
    private Task<List<CertificateNotification>> getNotProcessedCertificateNotifications(CancellationToken ct) {
        var expiredCode = EnumEncoding.GetCode(CertificateNotificationStatus.ExpiredWithoutAction);
        var closedCode = EnumEncoding.GetCode(CertificateNotificationStatus.Closed);
        var now = DateTime.UtcNow;
        return dbContext.CertificateNotifications
            .Where(n => n.StatusCode != expiredCode && n.StatusCode != closedCode && n.ExpirationDateUtc != null && n.ExpirationDateUtc < now)
            .OrderBy(n => n.ExpirationDateUtc)
            .Take(certificateNotificationsConfig.Value.ExpirationCheckBatchSize)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Marks the notification expired; the run saves all changes at its end.
    /// </summary>
    private Task notificationPlan(CertificateNotification notification, CancellationToken ct) =>
        certificateNotificationService.UpdateStatusIfExpiredAsync(notification, saveChanges: false);
}
