/*
 * Reports whether recovery succeeded as one boolean, false by default.
 */
namespace Melsano.Psc.Api.Users
{
    public class UserRecoveryModel
    {
        public bool Succeeded { get; set; }
    }
}
