/*
 * Pairs an API name with its secret as two plain strings.
 */
namespace Grant.Id.Api.Models
{
    public class ApiConnectionCredentials
    {
        public string ApiName { get; set; }
        public string ApiSecret { get; set; }
    }
}
