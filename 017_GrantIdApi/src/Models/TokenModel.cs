/*
 * Holds a token as one string property named Key.
 */
namespace Grant.Id.Api.Models
{
    public class TokenModel
    {
        public string Key { get; set; }
    }
}
