/*
 * Job kinds with fixed integer values, for maintenance and for refreshing timestamp requesters.
 */
namespace Melsano.TelreTo.Site.Classes.Jobs
{
    public enum JobsEnum
    {
        Maintenance = 0,
        RefreshAvailableTimestampRequesters = 1
    }
}
