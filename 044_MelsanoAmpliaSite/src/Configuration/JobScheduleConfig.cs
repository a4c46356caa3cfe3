/*
 * Holds cron-style schedule strings for recurring jobs and a 30-minute default limit on how long
 * the expired-certificate check runs.
 */
namespace Melsano.Amplia.Site.Configuration;

public class JobScheduleConfig
{
    public string CrlCheck { get; set; } = "* * * * *";
    public string CleanupUsedOtps { get; set; } = "*/5 * * * *";

    public string CheckExpiredManagedCertificatesJob { get; set; } = "0 5 * * *";

    public TimeSpan CheckExpiredManagedCertificatesJobMaxDuration { get; set; } = TimeSpan.FromMinutes(30);
}
