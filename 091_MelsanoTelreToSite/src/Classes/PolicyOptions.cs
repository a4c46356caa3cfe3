/*
 * Options handed, with the trust arbitrator, to policy construction.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public class PolicyOptions
    {
        public bool IgnoreRevocationStatusUnknown { get; set; }
    }
}
