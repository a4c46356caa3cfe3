using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Works out what a member may do in a subscription. The table is written from the callers (the
/// permission each controller action, service and access handler checks) and from the role names.
/// In an organization: every member (Signer, the role each added user holds) adds documents, acts on the
/// documents it reaches and uses the organization's templates and contacts; an Operator also works on
/// all of the organization's documents (the document operator of the organization details); a Manager
/// also runs folders, templates, contacts, document flows and reports; an Administrator (and the
/// subscription owner/administrator roles) may do everything there, users, settings, integrations and
/// billing included. The owner of a personal subscription (OwnerId) holds SubscriptionOwner in it.
/// On the root: Admin may do everything; Monitor reads; DocumentCreator creates documents; Basic creates
/// documents and organizations; OrganizationCreator creates organizations; BillingAdmin runs plans,
/// invoices, receipts and gateway operations; DsrAdmin the data subject requests. The system's own
/// settings, certificates, providers and jobs are granted by root roles only.
/// </summary>
public class RoleAuthorizationService(SubscriptionMapper subMapper, SubscriptionCache subscriptionCache) : EngineRoleAuthorizationService<
	SubscriptionMapper, Subscription, Agent, Entities.Application, SubscriptionAccess, ApplicationKey,
	AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, EntityTypes, Roles, RootRoles, Permissions>(subMapper)
{
	private static readonly Permissions[] billingAdmin = [
		Permissions.ManageBillingSettings, Permissions.ManageInvoicePaymentStatus, Permissions.ReadBillingConfigs, Permissions.ManageBillingPlans,
		Permissions.ManageInvoices, Permissions.ManageReceipts, Permissions.AdminReceipts,
		Permissions.ViewPaymentGatewayOperations, Permissions.ManagePaymentGatewayOperations,
	];

	private static readonly Permissions[] dsr = [Permissions.CreateDsrRequests, Permissions.ViewDsrRequests, Permissions.DsrRequestCreate, Permissions.DsrRequestRead];

	// The engine's child integration: nothing in the site serves child systems.
	private static readonly Permissions[] none = [Permissions.AccessParentIntegration];

	private static readonly Permissions[] rootOnly = [
		Permissions.HangfireAccess, Permissions.ManageSystemCertificates, Permissions.ManageSecurityContexts, Permissions.SecurityContextAccess,
		Permissions.GenerateInstanceDocumentsReport, Permissions.CreateOrganization, Permissions.ManageSystemOrganizations, Permissions.ManageOrganizations,
		Permissions.ManageTermsOfUse, Permissions.RefreshUserDocuments, Permissions.ManageGeneralSettings, Permissions.ManageSystemConfigs,
		Permissions.EditSysAdminOptions, Permissions.EditOrgDefinition, Permissions.UserManage, Permissions.AuditLogRead, Permissions.Admin, Permissions.Sendtoall,
		Permissions.ManageNotificationProviders, Permissions.ManageInstanceSignatureCertificate, Permissions.ManageCertificate, Permissions.EditCertificates,
		Permissions.ManageBlockedRecipients, Permissions.ManageFlow, Permissions.EditWebhooks, Permissions.GetInstanceDashboard, Permissions.ReadReports,
		Permissions.ScheduleBatchExpirationDocumentsJob, Permissions.IgnoreDocumentAuthorization, Permissions.DocumentInfoEveryAction, Permissions.RestoreFinishedDocument,
		.. billingAdmin, .. dsr,
		// The engine's installation-wide names: subscriptions' creation and update, api/admin, the events.
		Permissions.ManageSubscription, Permissions.ViewAccess, Permissions.Add, Permissions.Administer, Permissions.ViewWorkspaceAdministration,
		Permissions.ViewAgentActivity, .. none,
	];


	// What every member of an organization may do: add documents there, act on the documents it reaches, use templates and contacts.
	private static readonly Permissions[] member = [
		Permissions.Read, Permissions.Lookup, Permissions.View, Permissions.ViewOrganization, Permissions.ViewWithoutDetails, Permissions.SignWithThisOrganization,
		Permissions.CreateDocument, Permissions.ImportDocument, Permissions.Documents_Import, Permissions.AddDocument, Permissions.AddDocumentsToOrganization,
		Permissions.CreateDocumentBatches, Permissions.DocumentFastSign, Permissions.ViewDocument, Permissions.CanViewDocument, Permissions.DocumentInfo,
		Permissions.ViewParticipantsListAndOrderOfActions, Permissions.ViewDocumentImportData, Permissions.Update, Permissions.Edit, Permissions.Excluding, Permissions.Refuse,
		Permissions.SendApproval, Permissions.EditFlow, Permissions.EditSigningFlow, Permissions.RestartFlow, Permissions.AddFiles, Permissions.AddDocumentVersion,
		Permissions.CreateVersion, Permissions.RefuseDocument, Permissions.RefuseApproval, Permissions.CancelDocument, Permissions.PauseDocument,
		Permissions.PauseResumeDocument, Permissions.EditDocumentInformation, Permissions.EditDocumentInformations, Permissions.MoveDocument, Permissions.MoveToFolder,
		Permissions.Archive, Permissions.AccessCentralizedLink, Permissions.DocumentCreateNotification, Permissions.ViewExternalFlowDocument,
		Permissions.SubmitExternalFlowFiles, Permissions.ViewSignedDocumentWithExternalFlowBeforeCompleted, Permissions.protected_document_createFolder,
		Permissions.protected_document_resume, Permissions.ViewAttachments, Permissions.CreateAttachments, Permissions.AddAttachments, Permissions.EditAttachments,
		Permissions.AttachmentEdit, Permissions.AttachmentGetFile, Permissions.DeleteAttachments, Permissions.ViewMeetings, Permissions.ListMeetings,
		Permissions.CreateMeeting, Permissions.CreateMeetings, Permissions.DeleteMeeting, Permissions.DeleteMeetings, Permissions.Sessions_Create,
		Permissions.ViewTemplate, Permissions.ListTemplates, Permissions.UseTemplate, Permissions.CreateFromTemplate, Permissions.ViewSubscriptionContact,
		Permissions.UseSubscriptionContact, Permissions.ViewDocumentFlow, Permissions.Document_Flow_View, Permissions.ViewFolder, Permissions.FolderView,
		Permissions.FolderContentRead, Permissions.AddSubfolder, Permissions.CreateSubfolder,
	];

	// An operator also works on every document of the organization.
	private static readonly Permissions[] operate = [
		.. member, Permissions.ManageDocument, Permissions.Manage, Permissions.ManageOrganizationDocuments, Permissions.OverwriteDocumentsAndSigners,
		Permissions.CanViewAllOrganizationDocumentsAndFolders, Permissions.CanSeeSignerKeysOfDocuments, Permissions.ViewPrivateAttachments,
		Permissions.ViewCompleteEvidences, Permissions.DeleteDocument, Permissions.DeleteDocuments, Permissions.RestoreDocument, Permissions.RestoreDeletedDocument,
		Permissions.RestoreDocumentStatus, Permissions.ManageFolderDocuments, Permissions.CanViewFolders, Permissions.ExportDocumentsFromTemplate, Permissions.ViewSubscriptionDetails,
		Permissions.ViewRestrictedTemplate, Permissions.ViewRestrictedTemplates, Permissions.RestrictedTemplateRead,
	];

	// Only administrators manage the organization itself: users, settings, integrations, webhooks, billing, deletion.
	private static readonly Permissions[] adminOnly = [
		Permissions.ManageAgents, Permissions.EditUsers, Permissions.ViewUsers, Permissions.ViewInvites, Permissions.ViewApplications, Permissions.ViewChildRoles,
		Permissions.ViewAgentEvents, Permissions.ViewAgentActions, Permissions.ViewSubscriptionEvents, Permissions.ContactWebhooks, Permissions.ManageUsers,
		Permissions.ManageOrganizationUsers, Permissions.UpdateOrganization, Permissions.DeleteOrganization, Permissions.Rename, Permissions.UpdateSettings,
		Permissions.ManageOrganizationSettings, Permissions.ManageOrganizationIntegrations, Permissions.ManageWebhooks, Permissions.EditWebhook,
		Permissions.ViewOrganizationBillingInformation, Permissions.ManageOrganizationBillingInformation, Permissions.OrganizationBillingGet,
		Permissions.OrganizationBillingUpdate, Permissions.BillingManage, Permissions.BillingViewPaymentInfo, Permissions.BillingPayInvoice, Permissions.PayInvoices,
		Permissions.ManagePaymentMethods, Permissions.ViewPaymentsInformation, Permissions.ViewInvoiceReceipts, Permissions.ListInvoices, Permissions.ListReceipts,
		Permissions.CanDownloadInvoice, Permissions.UseCreditcard, Permissions.SetupCreditcard, Permissions.UserSubscribe, Permissions.ManageBillingSubscriptions, Permissions.NotarizeSignatures,
		// The engine's member read (users list) and member update (users' roles, invites, application keys).
		Permissions.FrameworkReadUsers, Permissions.ViewMembers, Permissions.ManageMembers, Permissions.ManageInvites,
	];

	private static readonly Permissions[] rootRead = [
		Permissions.Read, Permissions.Lookup, Permissions.View, Permissions.ViewOrganization, Permissions.ViewWithoutDetails, Permissions.ViewSubscriptionDetails,
		Permissions.ViewUsers, Permissions.ViewApplications, Permissions.ViewInvites, Permissions.ViewAgentEvents, Permissions.ViewAgentActions,
		Permissions.ViewSubscriptionEvents, Permissions.ViewDocument, Permissions.CanViewDocument, Permissions.DocumentInfo, Permissions.ViewFolder,
		Permissions.FolderView, Permissions.FolderContentRead, Permissions.CanViewFolders, Permissions.CanViewAllOrganizationDocumentsAndFolders,
		Permissions.ListTemplates, Permissions.ViewTemplate, Permissions.ViewDocumentFlow, Permissions.Document_Flow_View, Permissions.ViewSubscriptionContact,
		Permissions.ViewAttachments, Permissions.ViewMeetings, Permissions.ListMeetings, Permissions.ViewOrganizationBillingInformation, Permissions.ListInvoices,
		Permissions.ListReceipts, Permissions.ReadReports, Permissions.GetInstanceDashboard, Permissions.AuditLogRead, Permissions.ReadBillingConfigs,
		Permissions.FrameworkReadUsers, Permissions.ViewMembers,
	];

	/// <summary>
	/// The owner of a personal subscription holds SubscriptionOwner there (it has no access row).
	/// </summary>
	public override IEnumerable<Permissions> GetSubscriptionPermissions(ClaimsPrincipal user, SubscriptionSpecifier sub)
	{
		var permissions = base.GetSubscriptionPermissions(user, sub);
		var agentId = user.GetAgentId();
		if (!sub.IsRoot && agentId != null && subscriptionCache.GetAsync(sub.NormalSubscriptionId).GetAwaiter().GetResult()?.OwnerId == agentId)
		{
			permissions = permissions.Concat(GetSubscriptionPermissionsFromRoles([Roles.SubscriptionOwner], [], sub)).Distinct();
		}
		return permissions;
	}

	protected override IEnumerable<Permissions> GetSubscriptionPermissionsFromRoles(IEnumerable<Roles> subRoles, IEnumerable<RootRoles> rootRoles,
		SubscriptionSpecifier sub)
		=> subRoles.SelectMany(getPermissionsForRole).Concat(rootRoles.SelectMany(getPermissionsForRootRole)).Distinct();

	private static IEnumerable<Permissions> getPermissionsForRole(Roles role) => role switch
	{
		Roles.Admin or Roles.SubscriptionAdministrator or Roles.SubscriptionAdmin or Roles.SubscriptionOwner or Roles.AppBoss
			=> Enum.GetValues<Permissions>().Except(rootOnly),
		Roles.Manager => Enum.GetValues<Permissions>().Except(rootOnly).Except(adminOnly),
		Roles.Operator => operate,
		Roles.Basic or Roles.Signer or Roles.SignerUser or Roles.SubscriptionAgent => member,
		Roles.CanManageFolderAccesses => [Permissions.CanManageSignersInFolders, Permissions.ManageFolderSettings],
		_ => [],
	};

	private static IEnumerable<Permissions> getPermissionsForRootRole(RootRoles role) => role switch
	{
		RootRoles.Admin => Enum.GetValues<Permissions>().Except(none),
		RootRoles.Monitor => rootRead,
		RootRoles.DocumentCreator => [Permissions.CreateDocument, Permissions.ImportDocument, Permissions.Documents_Import, Permissions.AddDocument],
		RootRoles.Basic => [Permissions.CreateDocument, Permissions.ImportDocument, Permissions.Documents_Import, Permissions.AddDocument, Permissions.EditOrgDefinition],
		RootRoles.OrganizationCreator => [Permissions.CreateOrganization, Permissions.EditOrgDefinition],
		RootRoles.BillingAdmin => [.. billingAdmin, Permissions.ManageBillingSubscriptions, Permissions.ListInvoices, Permissions.ListReceipts, Permissions.ViewOrganizationBillingInformation,
			Permissions.ManageOrganizationBillingInformation, Permissions.OrganizationBillingGet, Permissions.OrganizationBillingUpdate, Permissions.ViewPaymentsInformation,
			Permissions.ViewInvoiceReceipts, Permissions.CanDownloadInvoice],
		RootRoles.DsrAdmin => dsr,
		_ => [],
	};
	/// <summary>
	/// Permissions the given subscription roles grant (no root roles).
	/// </summary>
	public IEnumerable<Permissions> GetPermissionsFromRoles(IEnumerable<Roles> roles)
		=> GetSubscriptionPermissionsFromRoles(roles ?? [], [], default);

	/// <summary>
	/// All subscriptions when a root role of the user grants the permission, else the subscriptions
	/// whose roles grant it.
	/// </summary>
	public SubscriptionScope GetSubscriptionScope(ClaimsPrincipal user, Permissions permission)
	{
		if (GetSubscriptionPermissionsFromRoles([], user.GetRootRoles<RootRoles>(), SubscriptionSpecifier.Root).Contains(permission))
			return SubscriptionScope.AllSubscriptions;
		return GetOrganizationRolesScope(user, permission);
	}

	/// <summary>
	/// The subscriptions whose roles (the user's claims on each) grant the permission; root roles
	/// do not count.
	/// </summary>
	public SubscriptionScope GetOrganizationRolesScope(ClaimsPrincipal user, Permissions permission)
	{
		var prefix = Claims.SubscriptionAccessPrefix + ":";
		var ids = user.Claims
			.Where(c => c.Type.StartsWith(prefix))
			.Select(c => Guid.TryParse(c.Type.Substring(prefix.Length), out var id) ? id : Guid.Empty)
			.Where(id => id != Guid.Empty && id != SubscriptionSpecifier.Root.Specifier)
			.Distinct()
			.Where(id => GetSubscriptionPermissionsFromRoles(user.GetRoles<Roles>(id), [], new SubscriptionSpecifier(id)).Contains(permission));
		return SubscriptionScope.Of(ids);
	}
}
