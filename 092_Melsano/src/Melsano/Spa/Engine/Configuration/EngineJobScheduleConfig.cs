namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// Cron schedules of the engine's recurring jobs ("JobSchedules" section).
/// </summary>
public class EngineJobScheduleConfig
{
    public string CleanupBlobStorages { get; set; } = "0 3 * * *";
    public string SyncSubscriptions { get; set; } = "*/5 * * * *";
}
