/*
 * Five permission flags: update, delete, manage users, manage integrations, view billing.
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
	}
}
