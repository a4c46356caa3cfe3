/*
 * One antivirus product found by a scan, with its name and flags for updates, spyware, firewall
 * and on-access scanning.
 */
namespace Melsano.Audit.Api.Scans.Datas
{
    public class AntivirusProductData
    {
        public string? Name { get; set; }
        public bool Updated { get; set; }
        public bool AutoUpdate { get; set; }
        public bool IsAntispyware { get; set; }
        public bool IsFirewallEnabled { get; set; }
        public bool OnAccessScanning { get; set; }
    }
}
