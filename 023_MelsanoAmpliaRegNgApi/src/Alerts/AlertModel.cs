/*
 * Carries a single settable OrderCount, which is zero until assigned.
 */
namespace Melsano.AmpliaRegNg.Api.Alerts
{
    public class AlertModel
    {
        public int OrderCount { get; set; }
    }
}
