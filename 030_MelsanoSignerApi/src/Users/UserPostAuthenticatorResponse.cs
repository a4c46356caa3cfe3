/*
 * Returns a Uri plus flags telling whether reauthentication or overwrite confirmation is required.
 */
namespace Melsano.Signer.Api.Users
{
    public class UserPostAuthenticatorResponse
    {
        public string Uri { get; set; }

        public bool RequiresReauthentication { get; set; }

        public bool RequiresOverwriteConfirmation { get; set; }
    }
}
