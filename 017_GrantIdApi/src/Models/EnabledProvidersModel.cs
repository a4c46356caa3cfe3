/*
 * Wraps a single value of the ExternalIdentityProviders enum as Provider.
 */
namespace Grant.Id.Api.Models
{
    public class EnabledProvidersModel
    {
        public ExternalIdentityProviders Provider { get; set; }
    }
}
