namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    /// <summary>
    /// Carries the header values forwarded with each call to the FaceTec server. Any property may
    /// be null when its header was absent.
    /// </summary>
    public class FaceTecApiHeaders
    {
        /// <summary>
        /// The value of the <c>X-User-Agent</c> HTTP header
        /// </summary>
        public string FaceTecUserAgent { get; set; }

        /// <summary>
        /// The value of the <c>X-FT-IPAddress</c> HTTP header
        /// </summary>
        public string ClientIpAddress { get; set; }

        /// <summary>
        /// The value of the <c>User-Agent</c> HTTP header
        /// </summary>
        public string ClientUserAgent { get; set; }

        /// <summary>
        /// The value of the <c>X-FaceTec-Session-State</c> HTTP header
        /// </summary>
        public string SessionState { get; set; }
    }
}
