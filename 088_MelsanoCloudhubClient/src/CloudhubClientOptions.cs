namespace Melsano.Cloudhub.Client
{
    /// <summary>
    /// Represents the Cloudhub client options.
    /// </summary>
    public class CloudhubClientOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Cloudhub integration is disabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if disabled; otherwise, <c>false</c>.
        /// </value>
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets the endpoint URI of the API.
        /// </summary>
        /// <value>
        /// The endpoint.
        /// </value>
        public string Endpoint { get; set; } = "https://cloudhub.example";

        /// <summary>
        /// Gets or sets the API key.
        /// </summary>
        /// <value>
        /// The API key.
        /// </value>
        public string ApiKey { get; set; }
    }
}
