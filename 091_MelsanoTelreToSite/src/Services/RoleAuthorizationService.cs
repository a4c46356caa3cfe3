/*
 * Turns a user's subscription roles and root roles into the set of permissions that the engine's
 * role authorization base class checks. GetSubscriptionPermissionsFromRoles joins the fixed lists
 * from the two private role tables. It then applies rules that depend on the subscription: on the
 * root subscription it may add the restriction read, and on any other it may add member reads for
 * root Managers and drops the FaceTec proxy, video identification and bio session uses that the
 * cached subscription does not allow. Finally it adds the engine's own matching permission values
 * and returns each permission once.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Passes the SubscriptionMapper to the engine base and fixes the entity, role and permission types
/// the base works with. The cache and BioConfig are read only inside
/// GetSubscriptionPermissionsFromRoles.
/// </summary>
public class RoleAuthorizationService(
    SubscriptionMapper subMapper,
    SubscriptionCache subscriptionCache,
    IOptions<BioConfig> bioConfig
) : EngineRoleAuthorizationService<
    SubscriptionMapper,
    Subscription,
    Agent,
    Application,
    SubscriptionAccess,
    ApplicationKey,
    AuthorizationData,
    RootAuthorizationData,
    SubscriptionAccessModel,
    EntityTypes,
    Roles,
    RootRoles,
    Permissions
    >(subMapper)
{
    /// <summary>
    /// Looked up by normal subscription id to read that subscription's feature flags.
    /// </summary>
    private readonly SubscriptionCache subscriptionCache = subscriptionCache;
    /// <summary>
    /// Supplies DefaultCanUseVideoIdentifications and DefaultCanPerformBioSessions, which apply
    /// when a subscription's own flag is null. It is read through Value on each call.
    /// </summary>
    private readonly IOptions<BioConfig> bioConfig = bioConfig;

    /// <summary>
    /// Copies whatever the base yields into a list and returns it with duplicates removed, so a
    /// permission that appears more than once in the base result reaches callers once.
    /// </summary>
    public override IEnumerable<Permissions> GetPermissions(System.Security.Claims.ClaimsPrincipal user, object? resource)
    {
        var all = new List<Permissions>(base.GetPermissions(user, resource));
        return all.Distinct();
    }

    /// <summary>
    /// Gets its result in four steps: the two role tables, additions and removals that depend on
    /// the subscription, expansion to the engine's names, then deduplication. Root-role permissions
    /// are merged in whether or not sub is the root subscription.
    /// </summary>
    protected override IEnumerable<Permissions> GetSubscriptionPermissionsFromRoles(
        IEnumerable<Roles> subRoles,
        IEnumerable<RootRoles> rootRoles,
        SubscriptionSpecifier sub
    )
    {
        // Both results are materialised with ToList. The all list is changed below, and others
        // stays separate so the root check can look at root-role grants alone.
        var all = subRoles
            .SelectMany(r => getPermissionsForRole(r))
            .ToList();
        var others = rootRoles
            .SelectMany(r => getPermissionsForRootRole(r))
            .ToList();
        all.AddRange(others);

        // The check against others means that, on the root subscription,
        // ReadSubscriptionRestriction is added only when the application-key read comes from a
        // root role (Admin or Manager). A subscription role that has the key read does not add it.
        if (sub.IsRoot)
        {
            // A root Cashier alone gets no ReadSubscriptionRestriction here, because its list
            // lacks ReadSubscriptionApplicationKeys, even though it can update restrictions.
            if (others.Contains(Permissions.ReadSubscriptionApplicationKeys))
            {
                all.Add(Permissions.ReadSubscriptionRestriction);
            }
        }
        else
        {
            // A root Manager, whose own list has no ReadSubscriptionMembers, can still read
            // members on non-root subscriptions. Because this runs before the expansion below, it
            // also brings in ViewMembers and FrameworkReadUsers.
            if (rootRoles.Contains(RootRoles.Manager))
            {
                all.Add(Permissions.ReadSubscriptionMembers);
            }

            Subscription? subscription;
            // NormalSubscriptionId is expected to be set here because sub is not root. When the
            // out value is null, each of the three feature permissions below is removed, whichever
            // roles granted it.
            subscriptionCache.TryGet(sub.NormalSubscriptionId!, out subscription);
            // The FaceTec proxy has no configured default, so the subscription's
            // CanUseFaceTecProxy alone decides. RemoveAll drops every copy, since several roles
            // may each have added it.
            if (all.Contains(Permissions.UseFaceTecProxy) &&
                    (subscription is null || !subscription.CanUseFaceTecProxy))
            {
                all.RemoveAll(p => p == Permissions.UseFaceTecProxy);
            }
            // A null CanUseVideoIdentifications falls back to the configured default. If the flag
            // is null and DefaultCanUseVideoIdentifications is false, ?? yields false, the
            // negation gives true, and the permission is removed. If the flag is true, the
            // permission stays whatever the default is.
            if (all.Contains(Permissions.UseVideoIdentifications) &&
                    (subscription is null || !(subscription.CanUseVideoIdentifications ?? bioConfig.Value.DefaultCanUseVideoIdentifications)))
            {
                all.RemoveAll(p => p == Permissions.UseVideoIdentifications);
            }
            // Same rule for bio sessions, using CanPerformBioSessions and
            // DefaultCanPerformBioSessions. Only the Use* permissions are filtered; the matching
            // Purchase* and Read* permissions stay.
            if (all.Contains(Permissions.UseBioSessions) &&
                    (subscription is null || !(subscription.CanPerformBioSessions ?? bioConfig.Value.DefaultCanPerformBioSessions)))
            {
                all.RemoveAll(p => p == Permissions.UseBioSessions);
            }
        }

        // The engine's application, agent, user and invite routes check its own names (by name, so they
        // have values of their own): the lists' application and member reads and their member update
        // (users' update, invites); its subscription, admin and event routes the root Admin's system
        // administration. Its child integration (AccessParentIntegration) has no equivalent: no role.
        if (all.Contains(Permissions.ReadSubscriptionApplications)) all.Add(Permissions.ViewApplications);
        // ReadSubscriptionMembers can come from the subscription Admin, the root Admin, or the
        // root Manager rule above.
        if (all.Contains(Permissions.ReadSubscriptionMembers)) all.AddRange([Permissions.ViewMembers, Permissions.FrameworkReadUsers]);
        // Only the subscription Admin and the root Admin hold UpdateSubscriptionMembers, so only
        // they gain the engine's generic Update and View values.
        if (all.Contains(Permissions.UpdateSubscriptionMembers)) all.AddRange([Permissions.ManageMembers, Permissions.Update, Permissions.ManageInvites, Permissions.View]);
        // SystemAdmin is in the root Admin list only, so these engine administration values reach
        // no other role. The expansions run after the feature removals and test only site
        // permissions, so none depends on another's additions.
        if (all.Contains(Permissions.SystemAdmin)) all.AddRange([Permissions.ManageSubscription, Permissions.ViewAccess, Permissions.Add, Permissions.Edit,
            Permissions.ViewWorkspaceAdministration, Permissions.Administer, Permissions.ViewAgentActivity]);

        // Duplicates are expected. For example, a user with both Admin and Viewer gets
        // ReadSubscriptionApplications twice, and the expansions may add values already present.
        return all.Distinct();
    }

    /// <summary>
    /// Unknown roles give an empty list rather than throwing, so an unrecognised role adds no
    /// permissions. Admin and CredentialManager differ only in the member permissions, subject deletion and
    /// identification documents.
    /// </summary>
    private List<Permissions> getPermissionsForRole(Roles role)
    {
        switch (role)
        {
            // This is the only subscription role with ReadSubscriptionMembers and
            // UpdateSubscriptionMembers, so it is the only one that triggers the member expansions
            // at the end of GetSubscriptionPermissionsFromRoles.
            case Roles.Admin:
                return
                [
                    Permissions.ReadSubscriptionMembers, Permissions.ReadSubscriptionApplications,
                    Permissions.ReadSubscriptionApplicationKeys, Permissions.PurchaseTimestamps,
                    Permissions.UpdateSubscriptionMembers, Permissions.ReadSubscriptionApplicationCredentials,
                    Permissions.ReadSubscriptionApplicationKeyPublicKeys, Permissions.ReadApplicationCsrs,
                    Permissions.UpdateApplicationKeys, Permissions.RequestApplicationKeys,
                    Permissions.UpdateApplications, Permissions.CreateSignatureSessions,
                    Permissions.ReadSignatureSessions, Permissions.ReadDocuments,
                    Permissions.PurchaseVideoIdentifications, Permissions.PurchaseBioSessions,
                    Permissions.ReadTransactions, Permissions.UseFaceTecProxy,
                    Permissions.UseBioSessions, Permissions.ReadSubscriptionFortFaceSettings,
                    Permissions.ReadSubscriptionScore, Permissions.UpdateSubscriptionFortFaceSettings,
                    Permissions.UseVideoIdentifications, Permissions.ReadBioSessions,
                    Permissions.ReadVideoIdentifications, Permissions.ReadScoreworkActivities,
                    Permissions.PerformScoreworkSessionsSelf, Permissions.ReadSubscriptionBilling,
                    Permissions.ReadSubscriptionInvoices, Permissions.ReadSubscriptionBalance,
                    Permissions.ReadSubscriptionUsage, Permissions.ReadSubscriptionPrices,
                    Permissions.ReadSubscriptionPayments, Permissions.PerformScoreworkSessions,
                    Permissions.ReadSubscriptionScoreSettings,
                    // Routes newer than these lists: 2D authentication, certificate login start, subject deletion and
                    // identification documents.
                    Permissions.DetailsManagement, Permissions.AuthenticationRequestStarting, Permissions.DeleteBioSubjects,
                    Permissions.BioSubjectReadIdentificationDocument,
                ];
            case Roles.CredentialManager:
                return
                [
                    Permissions.ReadSubscriptionApplications, Permissions.ReadSubscriptionApplicationKeys,
                    Permissions.PurchaseTimestamps, Permissions.ReadSubscriptionApplicationCredentials,
                    Permissions.ReadSubscriptionApplicationKeyPublicKeys, Permissions.ReadApplicationCsrs,
                    Permissions.UpdateApplicationKeys, Permissions.RequestApplicationKeys,
                    Permissions.UpdateApplications, Permissions.CreateSignatureSessions,
                    Permissions.ReadSignatureSessions, Permissions.ReadDocuments,
                    Permissions.PurchaseVideoIdentifications, Permissions.PurchaseBioSessions,
                    Permissions.ReadTransactions, Permissions.UseFaceTecProxy,
                    Permissions.UseBioSessions, Permissions.ReadSubscriptionFortFaceSettings,
                    Permissions.ReadSubscriptionScore, Permissions.UpdateSubscriptionFortFaceSettings,
                    Permissions.UseVideoIdentifications, Permissions.ReadBioSessions,
                    Permissions.ReadVideoIdentifications, Permissions.ReadScoreworkActivities,
                    Permissions.PerformScoreworkSessionsSelf, Permissions.ReadSubscriptionBilling,
                    Permissions.ReadSubscriptionInvoices, Permissions.ReadSubscriptionBalance,
                    Permissions.ReadSubscriptionUsage, Permissions.ReadSubscriptionPrices,
                    Permissions.ReadSubscriptionPayments, Permissions.PerformScoreworkSessions,
                    Permissions.ReadSubscriptionScoreSettings,
                    // Routes newer than these lists: 2D authentication and certificate login start.
                    Permissions.DetailsManagement, Permissions.AuthenticationRequestStarting,
                ];
            // Compared with CredentialManager, this role can request keys but cannot update keys
            // or applications. It also cannot buy video identifications, change FortFace settings,
            // run scorework sessions or read billing, prices, payments or score settings.
            case Roles.CredentialRequester:
                return
                [
                    Permissions.ReadSubscriptionApplications, Permissions.ReadSubscriptionApplicationKeys,
                    Permissions.PurchaseTimestamps, Permissions.ReadSubscriptionApplicationCredentials,
                    Permissions.ReadSubscriptionApplicationKeyPublicKeys, Permissions.ReadApplicationCsrs,
                    Permissions.RequestApplicationKeys, Permissions.CreateSignatureSessions,
                    Permissions.ReadSignatureSessions, Permissions.ReadDocuments,
                    Permissions.PurchaseBioSessions, Permissions.ReadTransactions,
                    Permissions.UseFaceTecProxy, Permissions.ReadSubscriptionFortFaceSettings,
                    Permissions.ReadSubscriptionScore, Permissions.UseBioSessions,
                    Permissions.UseVideoIdentifications, Permissions.ReadBioSessions,
                    Permissions.ReadVideoIdentifications, Permissions.ReadScoreworkActivities,
                    // Routes newer than these lists: 2D authentication and certificate login start.
                    Permissions.DetailsManagement, Permissions.AuthenticationRequestStarting,
                ];
            // This role has no Use* permissions, so the subscription feature filter never changes
            // it. Its ReadSubscriptionApplications still expands to ViewApplications.
            case Roles.Viewer:
                return
                [
                    Permissions.ReadSubscriptionApplications, Permissions.ReadSubscriptionApplicationKeys,
                    Permissions.PurchaseTimestamps, Permissions.ReadTransactions,
                    Permissions.ReadSubscriptionFortFaceSettings, Permissions.ReadSubscriptionScore,
                    Permissions.ReadScoreworkActivities, Permissions.PerformScoreworkSessionsSelf,
                ];
            default:
                return [];
        }
    }

    /// <summary>
    /// Only root roles grant UpdateSubscriptionRestriction and UpdateSubscriptionScoreSettings; only root
    /// Admin, the installation's administrator, the system routes (settings of any subscription, security
    /// contexts, diagnostics, timestamp tiers, requests and providers, sub-CAs, the SystemAdmin routes).
    /// Cashier gets billing and purchase permissions but no key, session or document access.
    /// Unknown root roles grant nothing.
    /// </summary>
    private List<Permissions> getPermissionsForRootRole(RootRoles role)
    {
        switch (role)
        {
            // Among root roles, only this one has the member permissions, DeleteBioSubjects, and
            // the management of manual validation and of its managers. SystemAdmin here is what
            // triggers the engine administration expansion.
            case RootRoles.Admin:
                return
                [
                    Permissions.ReadSubscriptionMembers, Permissions.ReadSubscriptionApplications,
                    Permissions.ReadSubscriptionApplicationKeys, Permissions.PurchaseTimestamps,
                    Permissions.UpdateSubscriptionRestriction, Permissions.UpdateSubscriptionMembers,
                    Permissions.ReadSubscriptionApplicationCredentials, Permissions.ReadSubscriptionApplicationKeyPublicKeys,
                    Permissions.ReadApplicationCsrs, Permissions.UpdateApplicationKeys,
                    Permissions.RequestApplicationKeys, Permissions.UpdateApplications,
                    Permissions.CreateSignatureSessions, Permissions.ReadSignatureSessions,
                    Permissions.ReadDocuments, Permissions.PurchaseVideoIdentifications,
                    Permissions.PurchaseBioSessions, Permissions.ReadTransactions,
                    Permissions.UseFaceTecProxy, Permissions.UpdateSubscriptionScoreSettings,
                    Permissions.UseBioSessions, Permissions.ReadSubscriptionFortFaceSettings,
                    Permissions.ReadSubscriptionScore, Permissions.UpdateSubscriptionFortFaceSettings,
                    Permissions.UseVideoIdentifications, Permissions.ReadBioSessions,
                    Permissions.ReadVideoIdentifications, Permissions.ReadScoreworkActivities,
                    Permissions.PerformScoreworkSessionsSelf, Permissions.ReadSubscriptionBilling,
                    Permissions.ReadSubscriptionInvoices, Permissions.ReadSubscriptionBalance,
                    Permissions.ReadSubscriptionUsage, Permissions.ReadSubscriptionPrices,
                    Permissions.ReadSubscriptionPayments, Permissions.PerformScoreworkSessions,
                    Permissions.ReadSubscriptionScoreSettings,
                    // The installation's administration (the older layer's IsAdmin routes): the system routes.
                    Permissions.SystemAdmin, Permissions.ManageSettings, Permissions.ManageSecurityContexts, Permissions.Diagnostics, Permissions.RemoteAccess,
                    Permissions.Permission_Timestamps_ListAll, Permissions.Permission_Timestamps_ListTiers, Permissions.Permission_Timestamps_TestTimestamps, Permissions.AccessSubCA,
                    // Routes newer than these lists: 2D authentication, certificate login start, subject deletion and
                    // identification documents; manual validation, its management and its managers'.
                    Permissions.DetailsManagement, Permissions.AuthenticationRequestStarting, Permissions.DeleteBioSubjects,
                    Permissions.BioSubjectReadIdentificationDocument, Permissions.BioManualValidationAnalyst, Permissions.BioManualValidationAnalystResolution,
                    Permissions.BioManualValidationStats, Permissions.ManageBioManualValidation, Permissions.ManageBioManualValidationManagers,
                ];
            // This list matches the root Admin's subscription permissions except for the member
            // permissions. On non-root subscriptions, GetSubscriptionPermissionsFromRoles adds the
            // member read back. For manual validation it gets only the analyst, resolution and
            // stats values.
            case RootRoles.Manager:
                return
                [
                    Permissions.ReadSubscriptionApplications, Permissions.ReadSubscriptionApplicationKeys,
                    Permissions.PurchaseTimestamps, Permissions.UpdateSubscriptionRestriction,
                    Permissions.ReadSubscriptionApplicationCredentials, Permissions.ReadSubscriptionApplicationKeyPublicKeys,
                    Permissions.ReadApplicationCsrs, Permissions.UpdateApplicationKeys,
                    Permissions.RequestApplicationKeys, Permissions.UpdateApplications,
                    Permissions.CreateSignatureSessions, Permissions.ReadSignatureSessions,
                    Permissions.ReadDocuments, Permissions.PurchaseVideoIdentifications,
                    Permissions.PurchaseBioSessions, Permissions.ReadTransactions,
                    Permissions.UseFaceTecProxy, Permissions.UpdateSubscriptionScoreSettings,
                    Permissions.UseBioSessions, Permissions.ReadSubscriptionFortFaceSettings,
                    Permissions.ReadSubscriptionScore, Permissions.UpdateSubscriptionFortFaceSettings,
                    Permissions.UseVideoIdentifications, Permissions.ReadBioSessions,
                    Permissions.ReadVideoIdentifications, Permissions.ReadScoreworkActivities,
                    Permissions.PerformScoreworkSessionsSelf, Permissions.ReadSubscriptionBilling,
                    Permissions.ReadSubscriptionInvoices, Permissions.ReadSubscriptionBalance,
                    Permissions.ReadSubscriptionUsage, Permissions.ReadSubscriptionPrices,
                    Permissions.ReadSubscriptionPayments, Permissions.PerformScoreworkSessions,
                    Permissions.ReadSubscriptionScoreSettings,
                    // Routes newer than these lists: 2D authentication and certificate login start; manual validation (analyst).
                    Permissions.DetailsManagement, Permissions.AuthenticationRequestStarting, Permissions.BioManualValidationAnalyst,
                    Permissions.BioManualValidationAnalystResolution, Permissions.BioManualValidationStats,
                ];
            // This role has none of the Use* permissions, so the subscription feature filter never
            // affects it.
            case RootRoles.Cashier:
                return
                [
                    Permissions.ReadSubscriptionApplications, Permissions.PurchaseTimestamps,
                    Permissions.UpdateSubscriptionRestriction, Permissions.PurchaseVideoIdentifications,
                    Permissions.PurchaseBioSessions, Permissions.ReadTransactions,
                    Permissions.ReadSubscriptionFortFaceSettings, Permissions.ReadSubscriptionScore,
                    Permissions.ReadScoreworkActivities, Permissions.PerformScoreworkSessionsSelf,
                    Permissions.ReadSubscriptionBilling, Permissions.ReadSubscriptionInvoices,
                    Permissions.ReadSubscriptionBalance, Permissions.ReadSubscriptionUsage,
                    Permissions.ReadSubscriptionPrices, Permissions.ReadSubscriptionPayments,
                ];
            default:
                return [];
        }
    }
}
