namespace Melsano.TelreTo.Site.Jobs
{
    /// <summary>
    /// Enumeration with the Recurring Jobs that will be scheduled by Hangfire
    /// </summary>
    public enum RecurringJobs
    {
        /// <summary>
        /// A recurring job that should remove old records of EventNotification table
        /// </summary>
        CleanupEventNotifications = 1,
    }
}
