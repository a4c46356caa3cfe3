namespace Melsano.Amplia.Api.Configuration
{
    /// <summary>
    /// The request for a mobile deep linking;
    /// </summary>
    public class MobileDeepLinkRequest
    {
        /// <summary>
        /// Define the mobile OS for which the deep link will be generated.
        /// </summary>
        public  string MobileOS { get; set; }

        /// <summary>
        /// Define the secret client (AMPLIA token) to be included on Amplia+ browser.
        /// </summary>
        public  string Secret { get; set; }

        /// <summary>
        /// Define a deep link back to your application where result should be returned.
        /// </summary>
        public  string ReturnUrl { get; set; }
    }
}
