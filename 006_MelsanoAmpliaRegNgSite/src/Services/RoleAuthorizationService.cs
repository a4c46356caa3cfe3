/*
 * Works out which Permissions a signed-in user holds on a subscription or an order, from the
 * user's subscription roles, root roles and device and confirmation claims, on top of the engine's
 * base role service. The user-based GetSubscriptionPermissions first decides whether the base
 * rules apply in full or whether roles are mapped through GetSubscriptionPermissionsFromRoles. It
 * then adds grants tied to a registration authority's issuing certification authority and to the
 * confirmation claim. The role tables at the end are built from shared static groups and feed
 * every path, including GetPermissionsDescription. Each public path ends with Distinct because the
 * groups overlap and several paths add the same name.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public partial class RoleAuthorizationService
        : EngineRoleAuthorizationService<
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
        >
    {
        /// <summary>
        /// Looked up by subscription id to find a subscription's type and to tell whether it is a
        /// RegistrationAuthority (with its CertificationAuthorityId) or a CertificationAuthority; a
        /// missing entry makes the authority-specific grants below add nothing.
        /// </summary>
        private readonly SubscriptionCache subscriptionCache;
        /// <summary>
        /// Its AgentBiometricsEnabled flag decides whether a user on an authorized device must also
        /// be biometrics-authorized before agentBioAuthorized can become true.
        /// </summary>
        private readonly IOptions<NorletraBioServiceConfig> norletraBioServiceConfig;
        /// <summary>
        /// Its AgentCertificateEnabled flag plays the same part for certificate authorization in
        /// that device check.
        /// </summary>
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;

        /// <summary>
        /// Only the mapper goes to the base class; the cache and both option sets are used only by
        /// the overrides in this class.
        /// </summary>
        public RoleAuthorizationService(
            SubscriptionMapper subMapper,
            SubscriptionCache subscriptionCache,
            IOptions<NorletraBioServiceConfig> norletraBioServiceConfig,
            IOptions<AppGeneralConfig> appGeneralConfig
        ) : base(
            subMapper
        )
        {
            this.subscriptionCache = subscriptionCache;
            this.norletraBioServiceConfig = norletraBioServiceConfig;
            this.appGeneralConfig = appGeneralConfig;
        }

        /// <summary>
        /// Resource-level permissions: the base result, plus SelfValidation on an order for a user
        /// linked to it, when the subscription permissions allow certificate updates but not
        /// self-validation.
        /// </summary>
        public override IEnumerable<Permissions> GetPermissions(ClaimsPrincipal user, object resource)
        {
            // Copied into a list so the order-specific grant can be tested with Contains and
            // appended.
            var permissions = new List<Permissions>(base.GetPermissions(user, resource));

            // Only an Order resource gets the extra check; any other resource keeps the base
            // result unchanged.
            if (resource is Order order)
            {
                // If there is no SelfValidation permission and CertificadUpdate is true
                // Check if user is one of the agents in the order and add next permissions if that's the case
                if (!permissions.Contains(Permissions.SelfValidation) &&
                    permissions.Contains(Permissions.CertificateUpdate))
                {
                    // Each id must be set before it is compared, so an order field left empty
                    // never counts as a match; being the validation agent, the confirmation agent
                    // or the creator of the order is enough.
                    if ((order.ValidationAgentId.HasValue && order.ValidationAgentId == user.GetAgentId()) ||
                        (order.ConfirmationAgentId.HasValue && order.ConfirmationAgentId == user.GetAgentId()) ||
                        (order.CreatorId.HasValue && order.CreatorId == user.GetAgentId()))
                    {
                        permissions.Add(Permissions.SelfValidation);
                    }
                }
            }

            // Distinct removes repeats that come from the base call; SelfValidation itself cannot
            // repeat because it is only added when absent.
            return permissions.Distinct();
        }

        public override IEnumerable<Permissions> GetSubscriptionPermissions(ClaimsPrincipal user, SubscriptionSpecifier sub)
        {
            // Stays false unless the user signed in from an authorized device; the subscription id
            // that device reports is then compared with the requested subscription.
            bool agentBioAuthorized = false;
            if (user.IsUsingAuthorizedDevice(out _, out Guid subscriptionId))
            {
                // A disabled feature flag makes its check pass. Example: biometrics enabled and
                // certificates disabled requires only IsBiometricsAuthorized; with both flags
                // disabled, any authorized device is enough.
                agentBioAuthorized = (!norletraBioServiceConfig.Value.AgentBiometricsEnabled || user.IsBiometricsAuthorized()) &&
                                     (!appGeneralConfig.Value.AgentCertificateEnabled || user.IsCertificateAuthorized());
            }

            // Call base to get some permissions (defined at the Engine) and then handle the remaining
            // PERMISSION_SPECIFIC settings.
            var permissions = new List<Permissions>();

            // Root subscriptions are evaluated by the engine's rules alone; only the certification
            // authority checks below can still add to them, and those skip root.
            if (sub.IsRoot)
            {
                permissions.AddRange(base.GetSubscriptionPermissions(user, sub));
            }
            else
            {
                // The base rules apply in full only when the device was authorized for this very
                // subscription; otherwise the agent roles are narrowed in the else branch.
                if (agentBioAuthorized && subscriptionId == sub.NormalSubscriptionId)
                {
                    permissions.AddRange(base.GetSubscriptionPermissions(user, sub));
                }
                else
                {
                    // Roles listed in Constants.AgentRoles are kept out of the role tables here,
                    // while the remaining subscription roles and all root roles are mapped
                    // normally. regularRoles is a deferred query over subscriptionRoles,
                    // enumerated again by Except and by Any.
                    var subscriptionRoles = user.GetRoles<Roles>(sub.NormalSubscriptionId);
                    var regularRoles = subscriptionRoles.Where(r => Constants.AgentRoles.Contains(r));

                    permissions.AddRange(
                        GetSubscriptionPermissionsFromRoles(
                            subscriptionRoles.Except(regularRoles),
                            user.GetRootRoles<RootRoles>(),
                            sub)
                    );

                    // Without a device authorized for this subscription, an agent role yields only
                    // these seven order permissions instead of its role table; for example, a
                    // ValidationAgent does not get the orderValidation group on this path.
                    if (regularRoles.Any())
                    {
                        permissions.Add(Permissions.OrderDetail);
                        permissions.Add(Permissions.OrderSelfDetail);
                        permissions.Add(Permissions.OrderSelfValidate);
                        permissions.Add(Permissions.OrderSelfReject);
                        permissions.Add(Permissions.OrderSelfReturn);
                        permissions.Add(Permissions.OrderSelfPrintQueue);
                        permissions.Add(Permissions.OrderSelfConfirm);
                    }
                }
            }

            // Evaluate specific PERMISSION_SPECIFIC

            // Update certificates permission alowed for the issuer certification authority
            var certificationAuthorityConfirmationSubscriptionId = user.GetCertificationAuthorityConfirmationClaim();
            // The registration authority case and the certification authority case each do their
            // own cache lookup; a subscription absent from the cache adds nothing in either case.
            if (!sub.IsRoot && subscriptionCache.TryGet(sub.NormalSubscriptionId, out var s))
            {
                // If we are checking permissions for a registration authority, and this authority is the issuing certification authority for the user's current subscription,
                // then he can update certificates for the registration authority.
                if (s is RegistrationAuthority ra)
                {
                    // Whatever the user holds on the issuing certification authority carries over
                    // to the registration authority, computed by calling this same method with the
                    // authority's id.
                    permissions.AddRange(
                        GetSubscriptionPermissions(user, new SubscriptionSpecifier(ra.CertificationAuthorityId))
                    );

                    // The confirmation claim must name this registration authority's own issuer.
                    // agentBioAuthorized reflects the device check at the top, which was made
                    // against the device's subscription, not this one.
                    if (agentBioAuthorized && certificationAuthorityConfirmationSubscriptionId.HasValue && certificationAuthorityConfirmationSubscriptionId.Value == ra.CertificationAuthorityId)
                    {
                        // In this case, since there is no agent authenticated for the registration authority, we compile
                        // the agent default roles for registration authorities and assign to the issuer certification authority agent that is validating.
                        var bioValidationPermissions = getPermissionsForRole(Roles.RAAgent, SubscriptionTypes.POSTPAID_SUBSCRIPTION);

                        // The subscription type passed only changes the administration groups, the
                        // Auditor and the daily report role, so RAAgent yields the same list for
                        // any type: agentSelf, orderView, orderValidation and orderConfirmation.
                        permissions.AddRange(bioValidationPermissions);
                        permissions.Add(Permissions.OrderCreateWithPresencialBiometrics);

                        // The fraud-condition acceptance also requires the fraud prevention claim
                        // on top of the biometric confirmation above.
                        if (user.GetFraudPreventionClaim())
                        {
                            permissions.Add(Permissions.OrderCertificateFraudConditionAccepted);
                        }
                    }
                }
            }

            // Update certificates permission for the certification authority himself
            if (!sub.IsRoot && subscriptionCache.TryGet(sub.NormalSubscriptionId, out var s2)
                && s2 is CertificationAuthority ca
                && agentBioAuthorized && certificationAuthorityConfirmationSubscriptionId.HasValue
                && certificationAuthorityConfirmationSubscriptionId.Value == ca.Id)
            {
                // Reached only for a cached CertificationAuthority whose own id is the one the
                // confirmation claim names, for a user who passed the device check.
                permissions.Add(Permissions.UpdateCertificate);
                permissions.Add(Permissions.SelfValidation);
            }

            // The recursive call for the issuer, the RAAgent list and the base result overlap
            // heavily; Distinct collapses them.
            return permissions.Distinct();
        }

        /// <summary>
        /// Variant that starts from stored subscription accesses instead of a ClaimsPrincipal, so
        /// no device or claim checks take part.
        /// </summary>
        public override IEnumerable<Permissions> GetSubscriptionPermissions(
            IEnumerable<SubscriptionAccessModel> agentSubscriptions,
            IEnumerable<RootRoles> rootRoles,
            SubscriptionSpecifier sub
        )
        {
            // Materialised with ToList so that the issuer's role permissions can be appended.
            var permissions = base.GetSubscriptionPermissions(agentSubscriptions, rootRoles, sub).ToList();

            // Evaluate specific PERMISSION_SPECIFIC
            // If there is a Registration Authority below, also handle special permissions to view info about it
            if (!sub.IsRoot && subscriptionCache.TryGet(sub.NormalSubscriptionId, out var s) &&
                s is RegistrationAuthority ra)
            {
                // Finds the agent's access to the issuing certification authority. Without one the
                // role list is empty, so only the root-role permissions and their name additions
                // are computed for that authority.
                var subAccessModel = agentSubscriptions.FirstOrDefault(s => s.SubscriptionId == ra.CertificationAuthorityId);
                var subRoles = subAccessModel?.Roles ?? [];

                permissions.AddRange(GetSubscriptionPermissionsFromRoles(subRoles, rootRoles,
                    new SubscriptionSpecifier(ra.CertificationAuthorityId)));
            }

            return permissions.Distinct();
        }

        /// <summary>
        /// Shared mapping from roles to permissions used by both subscription overloads; it also
        /// applies the root-only and non-root extras and the engine-name additions.
        /// </summary>
        protected override IEnumerable<Permissions> GetSubscriptionPermissionsFromRoles(
            IEnumerable<Roles> subRoles,
            IEnumerable<RootRoles> rootRoles,
            SubscriptionSpecifier sub
        )
        {
            // Root has no subscription, otherwise fetch it from the cache
            var subscription = sub.IsRoot
                ? null
                : subscriptionCache.Get(sub.NormalSubscriptionId);

            // The table for each role depends on the subscription type, so the same Administrator
            // role yields caAdministration only on a certification authority.
            var subPermissions = subRoles.SelectMany(r => getPermissionsForRole(r, subscription.SubType)).ToList();
            var rootPermissions = rootRoles.SelectMany(r => getPermissionsForRootRole(r)).ToList();

            // Return both sub role permissions and root permissions
            var permissions = new List<Permissions>(subPermissions);
            permissions.AddRange(rootPermissions);

            // Handle specific cases of PERMISSION_SPECIFIC
            if (sub.IsRoot)
            {
                // TenantCreate comes from the root Administrator, Auditor, Owner and Contributor
                // lists, so those roles can also update subscriptions at root level.
                if (rootPermissions.Contains(Permissions.TenantCreate))
                {
                    permissions.Add(Permissions.SubscriptionUpdate);
                }
            }
            else
            {
                // The root Auditor list lacks AgentUpdateSelf, so this puts it back on every
                // non-root subscription.
                if (rootRoles.Contains(RootRoles.Auditor))
                {
                    // Auditors can also update their own agents
                    permissions.Add(Permissions.AgentUpdateSelf);
                }
            }

            // The engine's user, invite, application and key routes check its own names: the lists' user read
            // and edit (member read and update) and the application configuration read. Its installation-wide
            // names (View over all subscriptions, api/admin, subscription create/update, agent lock, events)
            // come only with the root roles that hold every permission; its child integration
            // (AccessParentIntegration) has no equivalent here: no role.
            if (permissions.Contains(Permissions.ViewUsers)) permissions.AddRange([Permissions.FrameworkReadUsers, Permissions.ViewMembers]);
            // Example: a Coordinator on a registration authority holds ViewUsers, EditUsers and
            // ViewApplicationConfiguration through raAdministration, so it also gets
            // FrameworkReadUsers, ViewMembers, Update, ManageInvites, ManageMembers and
            // ViewApplications. No added name triggers another rule, so these lines may run in any
            // order.
            if (permissions.Contains(Permissions.EditUsers)) permissions.AddRange([Permissions.Update, Permissions.ManageInvites, Permissions.ManageMembers]);
            if (permissions.Contains(Permissions.ViewApplicationConfiguration)) permissions.Add(Permissions.ViewApplications);

            return permissions.Distinct();
        }

        // Pretends a new role is created now and get the related permissions
        public IEnumerable<Permissions> GetPermissionsDescription(IEnumerable<Roles> roles, SubscriptionSpecifier subscriptionSpecifier)
        {
            // Uses the subscription role table alone, with no root roles, device checks or
            // engine-name additions. An empty role list, or a subscription not found in the cache,
            // gives an empty result.
            var permissions = new List<Permissions>();

            foreach (var role in roles)
            {
                // The lookup repeats for each role, but its result does not depend on the role.
                subscriptionCache.TryGet(subscriptionSpecifier.NormalSubscriptionId, out var sub);
                if (sub != null)
                {
                    permissions.AddRange(getPermissionsForRole(role, sub.SubType));
                }
            }

            return permissions.Distinct();
        }

        // Permission groups of the subscription roles, named after the actions that check them.
        private static readonly Permissions[] orderView =
        [
            Permissions.PE_Default, Permissions.PE_Consultar_Pedidos, Permissions.PE_Consultar_Pedidos_Proprios,
            Permissions.PE_Consulta_Status_Pedidos, Permissions.PE_Consultar_TodosAlertas, Permissions.ReadOrder,
            Permissions.VisualizarSolicitacao, Permissions.Orders_ReadAttributes, Permissions.ViewEvents,
        ];

        /// <summary>
        /// Granted to GeneralManager, ValidationAgent and RAAgent.
        /// PE_Visualizar_Chave1_Emissao_Operador also sits in orderConfirmation, so the
        /// GeneralManager and RAAgent lists hold it twice until a caller applies Distinct.
        /// </summary>
        private static readonly Permissions[] orderValidation =
        [
            Permissions.CreateOrder, Permissions.Orders_Create, Permissions.Orders_Validate, Permissions.OrderSelect,
            Permissions.OrderValidating, Permissions.PE_Validacao, Permissions.PE_Validacao_AceiteTermo,
            Permissions.PE_Validacao_IniciarEmissao, Permissions.PE_Validacao_Desvincular, Permissions.PE_Validacao_Reparo,
            Permissions.PE_Validacao_SuspeitoManual, Permissions.PE_Renovacao, Permissions.PE_Realizar_Pagamentos,
            Permissions.PE_Permitir_Consulta_CNPJ, Permissions.PE_Atualiza_Biometria, Permissions.PE_Visualizar_Chave1_Emissao_Operador,
            Permissions.RE_Notificacao_Pedidos, Permissions.GerirCertificado, Permissions.EmitirCertificado,
            Permissions.PerformHolderVerification, Permissions.UseVideoIdentification_External_OnRa,
        ];

        /// <summary>
        /// Granted to GeneralManager, ConfirmationAgent and RAAgent.
        /// </summary>
        private static readonly Permissions[] orderConfirmation =
        [
            Permissions.PE_Confirmacao, Permissions.PE_Confirmacao_Desvincular, Permissions.PE_Revogar_Certificado,
            Permissions.PE_Edicao_Emissao_Certificados, Permissions.PE_Visualizar_Chave1_Emissao_Operador,
        ];

        /// <summary>
        /// Granted to GeneralManager, Coordinator, Administrator and Supervisor; Support takes only
        /// PE_Pedidos_Desbloquear from this group, and audit takes only ObterSaf.
        /// </summary>
        private static readonly Permissions[] orderSupervision =
        [
            Permissions.PE_Validacao_Desvincular_Forcar, Permissions.PE_Confirmacao_Desvincular_Forcar,
            Permissions.PE_Pedidos_Desbloquear, Permissions.PE_Pedidos_Cancelar, Permissions.PE_AlterarContaCliente,
            Permissions.PE_Validacao_Bypass_Autenticacao_Facial, Permissions.PE_Validacao_Remover_Flag_Suspeito_Automatico,
            Permissions.PE_Validacao_Remover_Flag_Atencao, Permissions.PE_Visualizar_Chave1_Emissao_Todos, Permissions.ObterSaf,
        ];

        // What an agent does for itself: device onboarding and authentication, own selfie, certificate sign-in.
        private static readonly Permissions[] agentSelf =
        [
            Permissions.RequestOnboarding, Permissions.RequestAuthentication, Permissions.EnrollOwnSelfie,
            Permissions.CERTIFICATE_AUTHENTICATE,
        ];

        /// <summary>
        /// Granted to GeneralManager, Coordinator, Administrator and Supervisor, and through audit
        /// to the Auditor role and the root Reader.
        /// </summary>
        private static readonly Permissions[] reports =
        [
            Permissions.ObterRelatorioEmissao, Permissions.ObterRelatorioCar, Permissions.ObterRelatorioPedidos,
            Permissions.ObterRelatorioTransacoes,
        ];

        // Registration authority administration: its users, agents, service places, devices, applications.
        private static readonly Permissions[] raAdministration =
        [
            Permissions.ViewUsers, Permissions.EditUsers, Permissions.ListRA, Permissions.ListRAGA, Permissions.AddRAGA, Permissions.EnrollRAGA, Permissions.ApproveRAGACert,
            Permissions.GetCertificateRAGA, Permissions.AP10_ListarLocaisDeAtendimento, Permissions.AP11_CriarLocalDeAtendimento,
            Permissions.ListDevices, Permissions.ListDevicesAudit, Permissions.CreateDevicesCheckpoint,
            Permissions.ManageBiometricsClnServer, Permissions.EditApplication, Permissions.ViewApplicationConfiguration,
            Permissions.AP15_ViewWebhooks,
        ];

        // Certification authority administration: the authority, its registration authorities, certificate
        // types, customer accounts, holder types and daily reports.
        private static readonly Permissions[] caAdministration =
        [
            Permissions.AddRA, Permissions.AUTHORITY_VIEW_DETAILS, Permissions.AUTHORITY_ADMINISTER,
            Permissions.CERTIFICATE_TYPE_ADMINISTER, Permissions.CUSTOMER_ACCOUNT_VIEW_DETAILS, Permissions.CUSTOMER_ACCOUNT_ADMINISTER,
            Permissions.ManageHolderTypes, Permissions.GeneratePkiBrazilReport, Permissions.GetPkiBrazilReport,
        ];

        /// <summary>
        /// Static readonly fields are initialised in textual order, so this array must stay
        /// declared after orderView and reports; placed above them, it would spread arrays that are
        /// still null when the type initialises.
        /// </summary>
        private static readonly Permissions[] audit =
        [
            .. orderView, .. reports, Permissions.ListRA, Permissions.ListRAGA, Permissions.AP10_ListarLocaisDeAtendimento,
            Permissions.ListDevices, Permissions.ListDevicesAudit, Permissions.ObterSaf,
        ];

        // What the root lists and root configuration let a reader see.
        private static readonly Permissions[] rootReading =
        [
            Permissions.ObterSaf, Permissions.ListSuspects, Permissions.Pep_SeeMaskedList, Permissions.ConsultarConfiguracoesRaiz,
            Permissions.AUTHORITY_VIEW_DETAILS, Permissions.CUSTOMER_ACCOUNT_VIEW_DETAILS, Permissions.GetPkiBrazilReport,
        ];

        /// <summary>
        /// The permissions a subscription role grants on a subscription of the given type. The administration
        /// roles of a certification authority also administer the authority itself (its registration authorities,
        /// certificate types, customer accounts, holder types, daily reports); on a registration authority (or a
        /// service place) they administer its agents, service places and devices. Agents act on orders.
        /// </summary>
        private List<Permissions> getPermissionsForRole(Roles role, SubscriptionTypes subscriptionType)
        {
            // Only CertificationAuthority counts here. A registration authority, the postpaid type
            // passed for biometric validation or any other type gets raAdministration alone.
            // Example: Administrator on a certification authority gets caAdministration,
            // raAdministration, orderView, orderSupervision and reports.
            var onCertificationAuthority = subscriptionType == SubscriptionTypes.CertificationAuthority;
            Permissions[] administration = onCertificationAuthority ? [.. caAdministration, .. raAdministration] : raAdministration;

            // Each case builds a new list, so callers may append to it. Repeats inside one list
            // are left to the callers' Distinct, and an unlisted role falls through to default and
            // grants nothing.
            switch (role)
            {
                case Roles.GeneralManager:
                    return [.. administration, .. orderView, .. orderValidation, .. orderConfirmation, .. orderSupervision, .. reports];

                case Roles.Coordinator:
                case Roles.Administrator:
                    return [.. administration, .. orderView, .. orderSupervision, .. reports];

                case Roles.Supervisor:
                    return [.. orderView, .. orderSupervision, .. reports];

                case Roles.Auditor:
                    // On a certification authority the Auditor also reads the authority, customer
                    // accounts and daily reports, names that caAdministration and rootReading also
                    // hold.
                    return onCertificationAuthority ? [.. audit, Permissions.AUTHORITY_VIEW_DETAILS, Permissions.CUSTOMER_ACCOUNT_VIEW_DETAILS, Permissions.GetPkiBrazilReport] : [.. audit];

                case Roles.Support:
                    return [.. orderView, Permissions.PE_Pedidos_Desbloquear];

                case Roles.ValidationAgent:
                    return [.. agentSelf, .. orderView, .. orderValidation];

                case Roles.ConfirmationAgent:
                    return [.. agentSelf, .. orderView, .. orderConfirmation];

                // The registration authority agent's defaults: validation and confirmation both.
                case Roles.RAAgent:
                    return [.. agentSelf, .. orderView, .. orderValidation, .. orderConfirmation];

                // Until approved (or regulated), an agent can only complete its own initial authentication.
                case Roles.PendingRegistrationAgent:
                case Roles.AgentPendingRegulatoryApproval:
                    return [.. agentSelf];

                // Applications that open orders for their holders (electronic registration authority, sales).
                case Roles.ElectronicRegistrationAuthority:
                    return [Permissions.CreateOrder, Permissions.Orders_Create, Permissions.Orders_CreateAndApprove, Permissions.Orders_ReadAttributes,
                        Permissions.PE_Consultar_Pedidos, Permissions.PE_Consulta_Status_Pedidos, Permissions.PE_Realizar_Pagamentos,
                        Permissions.PE_Renovacao, Permissions.UseVideoIdentification_External_OnRa];

                case Roles.SaleApp:
                    return [Permissions.CreateOrder, Permissions.Orders_Create, Permissions.Orders_ReadAttributes,
                        Permissions.PE_Consulta_Status_Pedidos, Permissions.PE_Realizar_Pagamentos, Permissions.PE_Renovacao];

                case Roles.PreVideoIdentificationApp:
                    return [Permissions.PE_Consultar_Pedidos, Permissions.Orders_ReadAttributes, Permissions.UseVideoIdentification_External_OnRa,
                        Permissions.FillPreVideoIdentificationInformation];

                case Roles.PkiBrazilDailyReportSender:
                    // On any other subscription type this role grants nothing, since the reports
                    // belong to certification authorities.
                    return onCertificationAuthority ? [Permissions.GeneratePkiBrazilReport, Permissions.GetPkiBrazilReport] : [];

                default:
                    return [];
            }
        }

        /// <summary>
        /// Root roles ignore the subscription; GetSubscriptionPermissionsFromRoles adds their lists
        /// on root and non-root subscriptions alike.
        /// </summary>
        private List<Permissions> getPermissionsForRootRole(RootRoles role)
        {
            switch (role)
            {
                case RootRoles.Administrator:
                    return
                    [
                        Permissions.AgentUpdateSelf,
                        Permissions.MsgBoardCreate,
                        Permissions.TenantCreate,
                        Permissions.MsgBoardDetail,
                        Permissions.MsgBoardUpdate,
                        Permissions.MsgBoardUserData,
                        Permissions.MsgBoardList,
                        Permissions.MsgBoardSearch,
                        Permissions.MsgBoardDelete,
                        Permissions.MsgBoardItems,
                        Permissions.AuSysConfigDetail,
                        Permissions.SelfValidation,
                        Permissions.AuSysConfigUpdate,
                        Permissions.CertificateList,
                        Permissions.RootCertificateUpdate,
                        Permissions.RootCertificateDetail,
                        Permissions.CertificateDetail,
                        Permissions.SerialNumberList,
                        Permissions.CertificateDetailHistory,
                        Permissions.UpdateCertificate,
                        Permissions.CertificateRevoke,
                        Permissions.CertificateDeRevoke,
                        Permissions.CertificateSegmentInclusion,
                        Permissions.CertificateSegmentExclusion,
                        Permissions.CertificateSourceDataList,
                        Permissions.CertificateSourceDataAdd,
                        Permissions.CertificateSourceDataRemove,
                        Permissions.CertificateSourceDataUpdate,
                        Permissions.CertificateSourceDataDetail,
                        Permissions.CertificateSourceDataDetailHistory,
                        Permissions.EncryptionCertificateRemove,
                        Permissions.EncryptionCertificateDetail,
                        Permissions.EncryptionCertificateDetailHistory,
                        Permissions.OrderAgentList,
                        Permissions.OrderCertificateAdd,
                        Permissions.OrderCertificateList,
                        Permissions.OrderCertificateRemove,
                        Permissions.OrderCertificateUpdate,
                        Permissions.OrderCreateEmailAddress,
                        Permissions.OrderCreateEmailConfirmation,
                        Permissions.OrderForceCancel,
                        Permissions.OrderList,
                        Permissions.OrderForceValidate,
                        Permissions.OrderCreateScheduleValidation,
                        Permissions.OrderPendingList,
                        Permissions.OrderPendingSelfList,
                        Permissions.OrderSelfList,
                        Permissions.OrderSelfValidation,
                        Permissions.OrderUpdate,
                        Permissions.CertificateProfileList,
                        Permissions.CertificateProfileSearch,
                        Permissions.CertificateProfileDeactivate,
                        Permissions.CertificateProfileActivate,
                        Permissions.CertificateProfileUpdate,
                        Permissions.CertificateProfileDetail,
                        Permissions.CertificateProfileCreate,
                        Permissions.EncryptionCertificateList,
                        Permissions.EncryptionCertificateSearch,
                        Permissions.EncryptionCertificatePolicyAdd,
                        Permissions.EncryptionCertificatePolicyRemove,
                        Permissions.EncryptionCertificatePolicyUpdate,
                        Permissions.EncryptionCertificateHealthCheckQR,
                        Permissions.EncryptionCertificateMigrate,
                        Permissions.EncryptionCertificateMigrationList,
                        Permissions.EncryptionCertificateMigrationListSchedule,
                        Permissions.EncryptionCertificateMigrationDetail,
                    ];

                // Matches the Administrator list except that it lacks AgentUpdateSelf and
                // MsgBoardUserData.
                case RootRoles.Auditor:
                    return new List<Permissions>
                    {
                        Permissions.MsgBoardCreate,
                        Permissions.TenantCreate,
                        Permissions.MsgBoardDetail,
                        Permissions.MsgBoardUpdate,
                        Permissions.MsgBoardList,
                        Permissions.MsgBoardSearch,
                        Permissions.MsgBoardDelete,
                        Permissions.MsgBoardItems,
                        Permissions.AuSysConfigDetail,
                        Permissions.SelfValidation,
                        Permissions.AuSysConfigUpdate,
                        Permissions.CertificateList,
                        Permissions.RootCertificateUpdate,
                        Permissions.RootCertificateDetail,
                        Permissions.CertificateDetail,
                        Permissions.SerialNumberList,
                        Permissions.CertificateDetailHistory,
                        Permissions.UpdateCertificate,
                        Permissions.CertificateRevoke,
                        Permissions.CertificateDeRevoke,
                        Permissions.CertificateSegmentInclusion,
                        Permissions.CertificateSegmentExclusion,
                        Permissions.CertificateSourceDataList,
                        Permissions.CertificateSourceDataAdd,
                        Permissions.CertificateSourceDataRemove,
                        Permissions.CertificateSourceDataUpdate,
                        Permissions.CertificateSourceDataDetail,
                        Permissions.CertificateSourceDataDetailHistory,
                        Permissions.EncryptionCertificateRemove,
                        Permissions.EncryptionCertificateDetail,
                        Permissions.EncryptionCertificateDetailHistory,
                        Permissions.OrderAgentList,
                        Permissions.OrderCertificateAdd,
                        Permissions.OrderCertificateList,
                        Permissions.OrderCertificateRemove,
                        Permissions.OrderCertificateUpdate,
                        Permissions.OrderCreateEmailAddress,
                        Permissions.OrderCreateEmailConfirmation,
                        Permissions.OrderForceCancel,
                        Permissions.OrderList,
                        Permissions.OrderForceValidate,
                        Permissions.OrderCreateScheduleValidation,
                        Permissions.OrderPendingList,
                        Permissions.OrderPendingSelfList,
                        Permissions.OrderSelfList,
                        Permissions.OrderSelfValidation,
                        Permissions.OrderUpdate,
                        Permissions.CertificateProfileList,
                        Permissions.CertificateProfileSearch,
                        Permissions.CertificateProfileDeactivate,
                        Permissions.CertificateProfileActivate,
                        Permissions.CertificateProfileUpdate,
                        Permissions.CertificateProfileDetail,
                        Permissions.CertificateProfileCreate,
                        Permissions.EncryptionCertificateList,
                        Permissions.EncryptionCertificateSearch,
                        Permissions.EncryptionCertificatePolicyAdd,
                        Permissions.EncryptionCertificatePolicyRemove,
                        Permissions.EncryptionCertificatePolicyUpdate,
                        Permissions.EncryptionCertificateHealthCheckQR,
                        Permissions.EncryptionCertificateMigrate,
                        Permissions.EncryptionCertificateMigrationList,
                        Permissions.EncryptionCertificateMigrationListSchedule,
                        Permissions.EncryptionCertificateMigrationDetail,
                    };

                // Every name here also appears in the Auditor list. TenantCreate is absent, so an
                // Operator does not receive SubscriptionUpdate at root level.
                case RootRoles.Operator:
                    return new List<Permissions>
                    {
                        Permissions.MsgBoardCreate,
                        Permissions.MsgBoardDetail,
                        Permissions.MsgBoardList,
                        Permissions.MsgBoardSearch,
                        Permissions.MsgBoardUpdate,
                        Permissions.SelfValidation,
                        Permissions.RootCertificateUpdate,
                        Permissions.CertificateDetail,
                        Permissions.SerialNumberList,
                        Permissions.UpdateCertificate,
                        Permissions.CertificateDeRevoke,
                        Permissions.EncryptionCertificateDetailHistory,
                        Permissions.OrderCreateEmailAddress,
                        Permissions.OrderForceCancel,
                        Permissions.OrderCreateScheduleValidation,
                        Permissions.OrderPendingSelfList,
                        Permissions.OrderSelfList,
                        Permissions.OrderSelfValidation,
                        Permissions.OrderUpdate,
                        Permissions.CertificateProfileList,
                        Permissions.CertificateProfileSearch,
                        Permissions.CertificateProfileDeactivate,
                        Permissions.EncryptionCertificateList,
                        Permissions.EncryptionCertificateSearch,
                        Permissions.EncryptionCertificatePolicyRemove,
                        Permissions.EncryptionCertificatePolicyUpdate,
                    };
                case RootRoles.Supervisor:
                    return new List<Permissions> { Permissions.Dashboard };

                case RootRoles.Supplier:
                    return new List<Permissions> { Permissions.SubscriptionOrderHistory };

                case RootRoles.Financial:
                    return new List<Permissions> { Permissions.GoalList };

                case RootRoles.User:
                    return new List<Permissions> { Permissions.AgentEncryptionCertificateLog };

                // The site's own root roles: the owner holds every permission, the contributor all but the root
                // configuration's edit and the PEP purge (neither the engine's child integration), the reader (audit) what the audit role reads plus the
                // root lists; the service roles what their callbacks check.
                case RootRoles.Owner:
                    // Enum.GetValues is read on each call, so any member later added to
                    // Permissions is granted to Owner at once, and to Contributor unless it is
                    // added to that exclusion list.
                    return [.. Enum.GetValues<Permissions>().Except([Permissions.AccessParentIntegration])];

                case RootRoles.Contributor:
                    // Excluding EditarConfiguracoesRaiz, Purge and AccessParentIntegration is all
                    // that separates Contributor from Owner.
                    return [.. Enum.GetValues<Permissions>().Except([Permissions.EditarConfiguracoesRaiz, Permissions.Purge, Permissions.AccessParentIntegration])];

                case RootRoles.Reader:
                    // ObterSaf appears in both audit and rootReading; the callers' Distinct leaves
                    // one.
                    return [.. audit, .. rootReading];

                case RootRoles.TrustedCertificateIssuingApp:
                    return [Permissions.PE_Consultar_Pedidos, Permissions.PE_Validacao_IniciarEmissao];

                case RootRoles.VideoConferenceService:
                    return [Permissions.PE_Default];

                case RootRoles.PSBio:
                    return [Permissions.PE_Webhook_Hablitar_Biometria];

                case RootRoles.DocumentValidationService:
                    return [Permissions.Activity];

                default:
                    // An unknown root role grants nothing, so a new RootRoles member needs its own
                    // case before it gives any access.
                    return new List<Permissions>();
            }
        }
    }
}
