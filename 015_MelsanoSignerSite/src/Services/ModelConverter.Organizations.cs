using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Applications;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// An organization's details page (OrganizationsController): the organization and what the user may do there.
/// </summary>
public partial class ModelConverter
{
	/// <summary>
	/// Fills the organization part of the details as ToOrganizationModel gives it, and the user's permissions on it
	/// (restoring documents is allowed with DeleteDocuments, which the organization's restoration routes require).
	/// </summary>
	public void FillModel(Subscription sub, OrganizationDetailsModel model, ClaimsPrincipal user)
	{
		var info = ToOrganizationModel(sub);
		model.Id = info.Id;
		model.Name = info.Name;
		model.Identifier = info.Identifier;
		model.Owner = info.Owner;
		model.Permissions = new OrganizationPermissionsModel
		{
			Update = roleAuthorizationService.HasPermission(user, Permissions.UpdateOrganization, sub),
			Delete = roleAuthorizationService.HasPermission(user, Permissions.DeleteOrganization, sub),
			ManageUsers = roleAuthorizationService.HasPermission(user, Permissions.ManageOrganizationUsers, sub),
			ManageIntegrations = roleAuthorizationService.HasPermission(user, Permissions.ManageOrganizationIntegrations, sub),
			ViewBillingInformation = roleAuthorizationService.HasPermission(user, Permissions.ViewOrganizationBillingInformation, sub),
			RestoreDocuments = roleAuthorizationService.HasPermission(user, Permissions.DeleteDocuments, sub),
		};
	}

	public ApplicationDisplayModel ToDisplayModel(Application application) => new()
	{
		Id = application.Id,
		Name = application.Name,
	};
}
