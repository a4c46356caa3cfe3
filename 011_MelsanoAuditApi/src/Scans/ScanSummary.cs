/*
 * Scan listing entry that links a scan to its inventory and workstation, with a date, an integer
 * version and the account user name.
 */
using System;

namespace Melsano.Audit.Api.Scans
{
    public class ScanSummary
    {
        public Guid Id { get; set; }
        public Guid InventoryId { get; set; }
        public Guid WorkstationId { get; set; }
        public DateTimeOffset Date { get; set; }
        public int Version { get; set; }
        public string? AccountUserName { get; set; }
    }
}
