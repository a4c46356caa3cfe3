/*
 * Identifies the two recurring jobs by the fixed numbers 1 and 2.
 */
namespace Melsano.Psc.Site.Jobs;

public enum RecurringJobs {
    CheckExpirationOfCertificateNotifications = 1,
    CheckKeyDeletionJob = 2
}
