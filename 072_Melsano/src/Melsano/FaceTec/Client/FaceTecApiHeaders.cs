namespace Melsano.FaceTec.Client
{
    /// <summary>
    /// FaceTec client magic api headers
    /// </summary>
    public class FaceTecApiHeaders
    {
        /// <summary>
        /// Null or empty properties are not sent as headers.
        /// </summary>
        public string FaceTecUserAgent { get; set; }
        public string ClientIpAddress { get; set; }
        public string ClientUserAgent { get; set; }
        public string SessionState { get; set; }
    }
}
