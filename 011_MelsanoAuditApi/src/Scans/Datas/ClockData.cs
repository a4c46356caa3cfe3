/*
 * Time synchronisation settings, the trusted server and sync type, kept as text.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class ClockData
    {
        public string? TrustedTimeServer { get; set; }
        public string? SyncType { get; set; }
    }
}
