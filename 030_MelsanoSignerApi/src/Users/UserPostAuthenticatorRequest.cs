/*
 * Single overwrite flag, false when omitted.
 */
namespace Melsano.Signer.Api.Users
{
    public class UserPostAuthenticatorRequest
    {
        public bool Overwrite { get; set; }
    }
}
