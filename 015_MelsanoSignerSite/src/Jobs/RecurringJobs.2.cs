/*
 * Gives each recurring job a fixed explicit number starting at 1, so no member has the default
 * value zero.
 */
namespace Melsano.Signer.Site.Jobs
{
    public enum RecurringJobs
    {
        CloseInvoices = 1,
        FetchInvoices = 2,
        FetchReceipts = 3,
        ScheduleReminders = 4,
        NotificationCleanup = 5,
        SynchronizeIdentifiers = 6,
        CleanupFailedHangfireJobs = 7,
        CloudSignatureSessionCleanup = 8,
    }
}
