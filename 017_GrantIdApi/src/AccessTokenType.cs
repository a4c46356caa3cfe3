/*
 * Two token kinds; Jwt is 0, so it is the default value.
 */
namespace Grant.Id.Api
{
    public enum AccessTokenType
    {
        Jwt,
        Reference
    }
}
