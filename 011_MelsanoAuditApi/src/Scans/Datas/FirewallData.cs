/*
 * Firewall state for each network profile: domain, private and public.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class FirewallData
    {
        public bool DomainNetwork { get; set; }
        public bool PrivateNetwork { get; set; }
        public bool PublicNetwork { get; set; }
    }
}
