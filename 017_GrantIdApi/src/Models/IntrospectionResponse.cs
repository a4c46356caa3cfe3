/*
 * Introspection result reduced to one flag saying whether the token is active.
 */
namespace Grant.Id.Api.Models
{
    public class IntrospectionResponse
    {
        public bool IsActive { get; set; }
    }
}
