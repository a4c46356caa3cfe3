/*
 * Declares the API connection post request type, which has no properties.
 */
namespace Grant.Id.Api.Scopes
{
    public class ApiConnectionPostRequest
    {

    }
}
