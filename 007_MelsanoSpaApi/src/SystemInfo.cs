/*
 * Product and SPA version info; Timestamp is computed from the current UTC clock on every read and
 * is never stored.
 */
using System;

namespace Melsano.Spa.Api 
{
    public class SystemInfo
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string SpaVersion { get; set; }
        public DateTimeOffset Timestamp => DateTimeOffset.UtcNow;
    }
}
