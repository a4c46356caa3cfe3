namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Plain strings passed to the client, with no validation here. Auth and Preview together
    /// select a tag manager environment. CspNonce must match the page's Content Security Policy
    /// nonce for the script to run.
    /// </summary>
    public class GoogleTagManagerConfigModel
    {
        /// <summary>
        /// Google Tag Manager ID. Can be found in account page on Google Tag Manager secife website.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Google Tag Manager authentication code. Can be found in account page on Google Tag Manager secife website.
        /// </summary>
        public string Auth { get; set; }

        /// <summary>
        /// Google Tag Manager environment name. Can be found in account page on Google Tag Manager secife website.
        /// </summary>
        public string Preview { get; set; }

        /// <summary>
        /// Custom Google Tag Manager resource path.
        /// </summary>
        public string ResourcePath { get; set; }

        /// <summary>
        /// Content Security Policy script nonce.
        /// </summary>
        public string CspNonce { get; set; }
    }
}
