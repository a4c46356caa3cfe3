/*
 * Role set numbered 0 to 6; Basic is 1 here but 2 in Roles.
 */
namespace Melsano.Signer.Api
{
    public enum RootRoles
    {
        Admin = 0,
        Basic = 1,
        DocumentCreator = 2,
        OrganizationCreator = 3,
        BillingAdmin = 4,
        DsrAdmin = 5,
        Monitor = 6
    }
}
