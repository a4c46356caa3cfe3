/*
 * Six boolean permissions on an organization, from updating and deleting to managing users and
 * integrations, viewing billing and restoring documents.
 */
namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationPermissionsModel
    {
        public bool Update { get; set; }
        public bool Delete { get; set; }
        public bool ManageUsers { get; set; }
        public bool ManageIntegrations { get; set; }
        public bool ViewBillingInformation { get; set; }
        public bool RestoreDocuments { get; set; }
    }
}
