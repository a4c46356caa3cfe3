namespace Melsano.Signer.Api.Users
{
    /// <summary>
    /// Response to an authenticator post request.
    /// </summary>
    public class UserPostAuthenticatorResponse
    {
        /// <summary>
        /// URI from where the user should start the authentication process
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Indicates if the user should re-authenticate.
        /// </summary>
        public bool RequiresReauthentication { get; set; }

        /// <summary>
        /// Indicates if the user should be prompted for subject overwriting.
        /// </summary>
        public bool RequiresOverwriteConfirmation { get; set; }

    }

}
