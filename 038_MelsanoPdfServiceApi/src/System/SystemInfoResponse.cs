/*
 * Returns the product name and version, plus a timestamp that keeps its UTC offset.
 */
using System;

namespace Melsano.PdfService.Api.System
{
    public class SystemInfoResponse
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
