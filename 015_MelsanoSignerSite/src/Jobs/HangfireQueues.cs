namespace Melsano.Signer.Site.Jobs
{
    /// <summary>
    /// Hangfire queue names (lowercase, as Hangfire requires).
    /// </summary>
    public static class HangfireQueues
    {
        public const string Critical = "critical";
        public const string Notifications = "notifications";
        public const string Low = "low";
    }
}
