/*
 * The whole payload of one workstation scan. Single-valued sections are objects, repeated sections
 * are lists, and every section is nullable.
 */
using Melsano.Audit.Api.Scans.Datas;
using System.Collections.Generic;

namespace Melsano.Audit.Api.Scans
{
    public class ScanData
    {
        public AccountPolicyData? AccountPolicy { get; set; }
        public List<AntivirusProductData>? AntivirusProducts { get; set; }
        public List<AuditPolicyData>? AuditPolicies { get; set; }
        public BasicSystemData? BasicSystem { get; set; }
        public List<BitLockerData>? BitLockers { get; set; }
        public ClockData? Clock { get; set; }
        public List<EventLogData>? EventLogs { get; set; }
        public FirewallData? Firewall { get; set; }
        public List<InstalledProgramData>? InstalledPrograms { get; set; }
        public RemoteAccessData? RemoteAccess { get; set; }
        public List<ScreenSaverData>? ScreenSavers { get; set; }
        public List<SystemUserData>? SystemUsers { get; set; }
        public CurrentSessionUserData? CurrentSessionUser { get; set; }
        public List<VeraCryptData>? VeraCrypts { get; set; }
        public WindowsUpdateData? WindowsUpdate { get; set; }
        /// <summary>
        /// Devices and PnpEntities are separate lists; only DeviceData has vendor and product
        /// identifiers.
        /// </summary>
        public List<DeviceData>? Devices { get; set; }
        public List<PnpEntityData>? PnpEntities { get; set; }
        /// <summary>
        /// Error messages are sent as plain strings next to the collected sections.
        /// </summary>
        public List<string>? ErrorMessages { get; set; }
    }
}
