using Microsoft.Win32;
using System;

namespace Melsano.Audit.Api.Scans.Datas
{
    /// <summary>
    /// Every value is a nullable string, InstallDate included, so callers must parse dates
    /// themselves and expect nulls.
    /// </summary>
    public class InstalledProgramData
    {
        /// <summary>
        /// aka name of the subkey - after last "\"
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// aka GetValue("DisplayVersion");
        /// </summary>
        public string? Version { get; set; }
        /// <summary>
        /// aka GetValue("Publisher");
        /// </summary>
        public string? Publisher { get; set; }
        /// <summary>
        ///  aka GetValue("InstallDate");
        /// </summary>
        public string? InstallDate { get; set; }
    }
}
