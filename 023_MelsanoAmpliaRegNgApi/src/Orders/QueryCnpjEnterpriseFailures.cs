/*
 * Organization lookup failures: OrganizationNotFound is 1, ResponsibleNotInOrganization 2.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum QueryCnpjEnterpriseFailures
    {
        OrganizationNotFound = 1,
        ResponsibleNotInOrganization
    }
}
