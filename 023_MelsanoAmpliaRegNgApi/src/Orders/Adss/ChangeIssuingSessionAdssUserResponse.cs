/*
 * Result of changing the session's Adss user: the new State, a registration snapshot and ExpiresIn
 * as a long.
 */
namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class ChangeIssuingSessionAdssUserResponse
    {
        public string State { get; set; }
        public AdssUserRegistrationModel UserRegistration { get; set; }
        public long ExpiresIn { get; set; }
    }
}
