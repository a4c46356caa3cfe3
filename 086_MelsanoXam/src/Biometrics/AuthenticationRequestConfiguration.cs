namespace Melsano.Xam.Biometrics
{
    /// <summary>
    /// The texts of the authentication prompt and whether the screen lock may stand in for biometrics.
    /// </summary>
    public class AuthenticationRequestConfiguration
    {
        public string Title { get; set; }
        public string Reason { get; set; }
        public string CancelTitle { get; set; }
        /// <summary>
        /// Null hides the fallback button.
        /// </summary>
        public string FallbackTitle { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
    }
}
