namespace Grant.Id.Client
{
    /// <summary>
    /// Grant.Id settings. With Enabled false the AspNetCore registration supplies the Disabled* services.
    /// </summary>
    public class GrantIdOptions
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// The authorization server (token endpoint host).
        /// </summary>
        public string AuthServerUri { get; set; }

        /// <summary>
        /// The identity service API.
        /// </summary>
        public string IdentityServiceUri { get; set; }

        /// <summary>
        /// The application credentials (client id and secret) used for the client-credentials token and
        /// resource owner sign-ins.
        /// </summary>
        public string ResourceOwnerPasswordAppId { get; set; }

        public string ResourceOwnerPasswordAppSecret { get; set; }

        /// <summary>
        /// Culture name sent as Accept-Language, e.g. "pt-BR".
        /// </summary>
        public string Culture { get; set; }
    }
}
