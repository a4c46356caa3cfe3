/*
 * Reports a version string, an OS string and whether cancellation was requested.
 */
using System;

namespace Melsano.WebPki.CommonApi {
    public class GetInfoResponse {
        public string Version { get; set; }
        public bool CancelRequested { get; set; }
        public string OS { get; set; }
    }
}
