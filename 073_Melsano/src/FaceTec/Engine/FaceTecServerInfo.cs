/*
 * Nullable version, mode and type strings that describe the server which produced a response.
 */
using System;

namespace Melsano.FaceTec.Engine
{
    public class FaceTecServerInfo
    {
        public string? CoreServerSDKVersion { get; set; }

        public string? CustomOrStandardServerSDKVersion { get; set; }

        public string? Mode { get; set; }

        public string? Type { get; set; }
    }
}
