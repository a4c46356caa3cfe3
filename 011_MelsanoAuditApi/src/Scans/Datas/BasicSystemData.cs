/*
 * Core machine facts from a scan, mostly as free text: hardware, operating system, product and
 * activation details, firmware date and identity fields.
 */
using System;

namespace Melsano.Audit.Api.Scans.Datas
{
    public class BasicSystemData
    {
        public string? MachineName { get; set; }
        public string? Os { get; set; }
        public string? Cpu { get; set; }
        public string? Ram { get; set; }
        /// <summary>
        /// CPU hardware architecture: "x86", "x64", "ARM", "ARM32",
        /// "ARM64", "IA64"
        /// </summary>
        public string? CpuArchitecture { get; set; }
        public string? ProductId { get; set; }
        public string? ProductKey { get; set; }
        public string? ActivationStatus { get; set; }
        public string? SerialNumber { get; set; }
        /// <summary>
        /// Nullable plain DateTime with no offset, unlike the DateTimeOffset timestamps in the
        /// summary models.
        /// </summary>
        public DateTime? BiosReleaseDate { get; set; }
        public string? MacAddressWireless { get; set; }
        public string? Manufacturer { get; set; }
        public string? Model { get; set; }
        public string? SystemFamily { get; set; }
    }
}
