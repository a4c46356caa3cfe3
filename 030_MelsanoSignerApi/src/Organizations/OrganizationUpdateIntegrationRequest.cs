/*
 * A request type that inherits everything from IntegrationsModel and adds no fields or logic.
 */
namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationUpdateIntegrationRequest : IntegrationsModel
    {
        public OrganizationUpdateIntegrationRequest()
        {
        }

    }
}
