/*
 * Normal is 0 and the default; TwoDigitButtons follows as 1.
 */
using Grant.Id.Api.Attributes;

namespace Grant.Id.Api
{
    public enum PasswordInputMode
    {
        [Code("N")] Normal = 0,
        [Code("TDB")] TwoDigitButtons
    }
}
