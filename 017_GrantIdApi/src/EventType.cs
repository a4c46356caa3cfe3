/*
 * Values are explicit and out of numeric order; declaration order does not matter.
 */
namespace Grant.Id.Api
{
    public enum EventType
    {
        Sms = 17,
        Email = 21,
        Authenticator = 9,
        SecondPassword = 25,
        Login = 1,
        Registration = 6
    }
}
