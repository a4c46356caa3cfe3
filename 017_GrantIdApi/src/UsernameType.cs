/*
 * Explicit values 0 to 3 with Codes; Email, at 0, is the default.
 */
using Grant.Id.Api.Attributes;

namespace Grant.Id.Api
{
    public enum UsernameType
    {
        [Code("EM")] Email = 0,
        [Code("CI")] CustomInformation = 1,
        [Code("PH")] Phone = 2,
        [Code("CPF")] Cpf = 3
    }
}
