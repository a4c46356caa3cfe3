/*
 * Maps site entities and configuration objects to the API models, summaries and CSV rows the site
 * returns. It extends the engine's base converter and overrides that converter's subscription,
 * subscription-access and user conversions. Public To* methods build a model and pass it to
 * private fill* helpers, so a summary and the detailed model derived from it share one set of
 * field assignments. Each stored file becomes a FileModel whose Location is a download link built
 * from an API path by the access-ticket provider. Options are read through .Value on each call,
 * and time-dependent flags are computed against the injected time provider at conversion time.
 */
using HolderTypeSummary = Melsano.AmpliaRegNg.Api.HolderType.HolderTypeSummary;
using HolderTypeModel = Melsano.AmpliaRegNg.Api.HolderType.HolderTypeModel;
using DigestAlgorithmAndValueModel = Melsano.AmpliaRegNg.Api.DigestAlgorithmAndValueModel;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Api;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Linq;
using System;
using Melsano.AmpliaRegNg.Site.Classes.Csv;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Api.Reports;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities;
using Microsoft.Extensions.Localization;
using Melsano.AmpliaRegNg.Api.DocumentValidation;
using Grant.Id.Api.Models;
using Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities;
using Melsano.AmpliaRegNg.Api.Configuration;
using Melsano.AmpliaRegNg.Api.Devices;
using Melsano.AmpliaRegNg.Api.CustomerAccounts;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.HolderType;
using Melsano.AmpliaRegNg.Api.DailyReport;
using Melsano.AmpliaRegNg.Api.Settings;
using Melsano.Pki;
using Melsano.AmpliaRegNg.Api.ServicePlaces;
using Melsano.AmpliaRegNg.Api.LegalRepresentant;
using Melsano.AmpliaRegNg.Api.People;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Amplia.Api;
using Microsoft.Extensions.Logging;
using Melsano.AmpliaRegNg.Api.Orders;
using Grant.Id.Client;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.SafClient;
using Microsoft.Extensions.Logging.Abstractions;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Services
{

    /// <summary>
    /// Binds the engine's generic converter to this site's entity types (subscription, agent, user,
    /// application, access, key) and to its API model, event, entity-type and role types, so the
    /// base overrides below receive and return these concrete types.
    /// </summary>
    public class ModelConverter : EngineModelConverter<Site.Entities.Subscription, Site.Entities.Agent, Site.Entities.User, Site.Entities.Application, Site.Entities.SubscriptionAccess, Site.Entities.ApplicationKey, Api.Subscriptions.SubscriptionModel, Api.Users.UserModel, Api.Authorization.AuthorizationData, Api.Authorization.RootAuthorizationData, Api.Authorization.SubscriptionAccessModel, Api.Authorization.SubscriptionAccessDetailedModel, Api.EventTypes, Api.EntityTypes, Api.Roles, Api.RootRoles>
    {
        /// <summary>
        /// Every FileModel.Location and download URL in this class comes from passing an API path
        /// to this provider, so links for orders, holders, suspects, authorities and SAF
        /// occurrences all take one form.
        /// </summary>
        private readonly IAccessTicketProvider accessTicketProvider;
        /// <summary>
        /// Gives the service for a certificate format, which supplies holder and order parameters,
        /// the state table used for addresses and the CanFillFromCsr flag on certificate types.
        /// </summary>
        private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
        /// <summary>
        /// Supplies the fallback state table for addresses that are converted without a certificate
        /// format.
        /// </summary>
        private readonly IFlavourService flavourService;
        /// <summary>
        /// Used only by the full order conversion, to compute the caller's permissions on that
        /// order from its claims.
        /// </summary>
        private readonly RoleAuthorizationService roleAuthorizationService;
        private readonly UrlProvider urlProvider;
        /// <summary>
        /// Holds the download file names; some are used as they are and others get a ".pdf" or
        /// ".mp4" suffix appended here.
        /// </summary>
        private readonly IOptions<FileNames> fileNames;
        /// <summary>
        /// Read through .Value on every call, so validation-step, liveness-bypass, lock and
        /// issue-type flags follow the current order options.
        /// </summary>
        private readonly IOptions<OrderConfig> orderConfig;
        /// <summary>
        /// Provides "now" for expiry, archive, lock, audit and unlock-countdown values, so two
        /// conversions of the same entity at different moments can differ.
        /// </summary>
        private readonly ITimeProvider timeProvider;
        /// <summary>
        /// Resolves SAF codes to cached entities and feature values; when a lookup misses, the
        /// occurrence conversion logs a warning through the logger below and leaves the item out.
        /// </summary>
        private readonly SafCache safCache;
        private readonly ILogger<ModelConverter> logger;
        private readonly IOptions<AuditConfig> auditConfig;
        /// <summary>
        /// Translates a document validation type name, which is inserted into the report file name
        /// pattern.
        /// </summary>
        private readonly IStringLocalizer<ModelConverter> localizer;
        /// <summary>
        /// Read only when converting the order options, where any of three configured
        /// document-analysis settings turns the validation step on.
        /// </summary>
        private readonly IOptions<AcertpixConfig> acertpixConfig;
        /// <summary>
        /// Its Enabled flag feeds the required validation steps, the pre-validation photo and
        /// document rules, and the list of pendency reasons.
        /// </summary>
        private readonly IOptions<SafConfig> safConfig;
        /// <summary>
        /// Its AgentCertificateEnabled flag is passed to the initial-authentication check that
        /// gates the ApproveRegulation permission of registration agents.
        /// </summary>
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;

        /// <summary>
        /// Only the child role mapper provider goes to the base converter; every other dependency
        /// is kept in this class's own fields.
        /// </summary>
        public ModelConverter(Melsano.Spa.Engine.ChildIntegration.IChildMapperProvider<Api.Subscriptions.SubscriptionModel, Api.Authorization.SubscriptionAccessModel, Api.Users.UserModel, Api.Roles, Api.RootRoles> childRoleMapperProvider, IAccessTicketProvider accessTicketProvider, CertificateFormatServiceProvider certificateFormatServiceProvider, IFlavourService flavourService, RoleAuthorizationService roleAuthorizationService, UrlProvider urlProvider, IOptions<FileNames> fileNames, IOptions<OrderConfig> orderConfig, ITimeProvider timeProvider, SafCache safCache, ILogger<ModelConverter> logger, IOptions<AuditConfig> auditConfig, IStringLocalizer<ModelConverter> localizer, IOptions<AcertpixConfig> acertpixConfig, IOptions<SafConfig> safConfig, IOptions<AppGeneralConfig> appGeneralConfig) : base(childRoleMapperProvider)
        {
            this.accessTicketProvider = accessTicketProvider;
            this.certificateFormatServiceProvider = certificateFormatServiceProvider;
            this.flavourService = flavourService;
            this.roleAuthorizationService = roleAuthorizationService;
            this.urlProvider = urlProvider;
            this.fileNames = fileNames;
            this.orderConfig = orderConfig;
            this.timeProvider = timeProvider;
            this.safCache = safCache;
            this.logger = logger;
            this.auditConfig = auditConfig;
            this.localizer = localizer;
            this.acertpixConfig = acertpixConfig;
            this.safConfig = safConfig;
            this.appGeneralConfig = appGeneralConfig;
        }

        public override Api.Authorization.SubscriptionAccessModel ToModel(Site.Entities.SubscriptionAccess subAccess)
        {
            // The base conversion fills the access fields, and the contact is then read from the
            // access record itself, so it reflects the contact stored on that access and not on
            // the user.
            Api.Authorization.SubscriptionAccessModel m = base.ToModel(subAccess);
            m.Contact = this.ToContactModel(subAccess);
            return m;
        }

        public Api.EventModel ToAppModel(Spa.Engine.Entities.Event<Site.Entities.Subscription, Site.Entities.Agent, Site.Entities.SubscriptionAccess, Api.EventTypes, Api.EntityTypes, Api.Roles, Api.RootRoles> e)
        {
            // Shares fillEventModel with the audit-trail conversion, so both carry the same base
            // event fields.
            return this.fillEventModel(new Api.EventModel(), e);
        }

        public AuditTrailEventModel ToAuditTrailModel(Spa.Engine.Entities.Event<Site.Entities.Subscription, Site.Entities.Agent, Site.Entities.SubscriptionAccess, Api.EventTypes, Api.EntityTypes, Api.Roles, Api.RootRoles> e)
        {
            // AgentName is set before the shared fill and is null when the event has no Agent
            // loaded; the shared fill does not touch it.
            return this.fillEventModel(new AuditTrailEventModel { AgentName = e.Agent?.Name }, e);
        }

        public AuditTrailAgentModel ToAuditTrailAgentModel(Site.Entities.User agent)
        {
            return new AuditTrailAgentModel
            {
                Name = agent.Name,
                Identifier = agent.Identifier,
            };
        }

        /// <summary>
        /// Generic over the event model type so the plain event model and the audit-trail model,
        /// which derives from it, reuse one copy of these assignments and keep their concrete type.
        /// </summary>
        private TModel fillEventModel<TModel>(TModel model, Spa.Engine.Entities.Event<Site.Entities.Subscription, Site.Entities.Agent, Site.Entities.SubscriptionAccess, Api.EventTypes, Api.EntityTypes, Api.Roles, Api.RootRoles> e) where TModel : Api.EventModel
        {
            model.Id = e.Id;
            // The model receives the specifier value from the event's subscription specifier, not
            // a database id.
            model.SubscriptionId = e.SubscriptionSpecifier.Specifier;
            model.AgentId = e.AgentId;
            model.Date = e.Date;
            model.Type = e.Type;
            model.EntityType = e.EntityType;
            model.EntityId = e.EntityId;
            model.Details = e.Details;
            model.RemoteIPAddress = e.RemoteIPAddress;
            model.RemotePort = e.RemotePort;
            
            return model;
        }

        /// <summary>
        /// Copies the event's extra data one field at a time; nested parts are converted only when
        /// present, so a missing device, biometrics blob, SAF query or biometric status gives nulls
        /// in the model instead of failing.
        /// </summary>
        public EventDataModel ToModel(EventData data)
        {
            EventDataModel model = new()
            {
                EventId = data.EventId,
                UserAgent = data.UserAgent,
                Device = data.Device == null ? null : ToSummary(data.Device),
                OrderDeclineReason = data.OrderDeclineReason,
                OrderPendencyReason = data.OrderPendencyReason,
                OrderRevocationReason = data.OrderRevocationReason,
                OrderUnlockReason = data.OrderUnlockReason,
                ReasonDesc = data.ReasonDesc,
                OrderFromQueue = data.OrderFromQueue,
                FaceValidationResponseAvailable = data.FaceValidationResponseAvailable,
                FaceValidationProbability = data.FaceValidationProbability,
                FaceValidationSimilarity = data.FaceValidationSimilarity,
                QRCodeValidationSuccess = data.QRCodeValidationSuccess,
                QRCodeValidationNameSimilarity = data.QRCodeValidationNameSimilarity,
                BasicValidationSuccess = data.BasicValidationSuccess,
                BasicValidationNameSimilarityRFB = data.BasicValidationNameSimilarityRFB,
                BasicValidationNameSimilarityCNH = data.BasicValidationNameSimilarityCNH,
                SuspectedFaceBiometrics = data.SuspectedFaceBiometricsBlobId == null ? null : new FileModel
                {
                    ContentType = data.SuspectedFaceBiometricsMimeType,
                    Id = data.SuspectedFaceBiometricsBlobId.Value,
                    Location = accessTicketProvider.GetDownloadLink($"/api/events/{data.EventId}/data/suspected-face-biometrics"),
                    Name = data.SuspectedFaceBiometricsBlobId.Value.ToString(),
                },
                SafQuery = data.SafQuery?.Features != null
                    ? safCache.GetFeatureValue(data.SafQuery.Features)?.ConvertAll(ToModel)
                    : null,
                LocalStatus = data.NorletraPSBioStatus?.LocalStatus,
                PsbioStatus = data.NorletraPSBioStatus?.PsbioStatus,
                CacheStatus = data.NorletraPSBioStatus?.CacheStatus,
                ConfirmedFraud = data.NorletraPSBioStatus?.ConfirmedFraud,
                LivenessSuccess = data.LivenessSuccess,
                LivenessAttemptId = data.LivenessAttemptId,
                DocumentFaceMatched = data.DocumentFaceMatched,
                DocumentMatchLevel = data.DocumentMatchLevel,
                AcertpixAnaliseId = data.AcertpixAnaliseId,
                AcertpixStatus = data.AcertpixStatus,
                AcertpixStatusName = data.AcertpixStatusName,
                AcertpixProduct = data.AcertpixProduct,
                AcertpixMotivoTexto = data.AcertpixMotivoTexto,
                AcertpixSimilarity = data.AcertpixSimilarity,
                AcertpixDocumentoscopiaScore = data.AcertpixDocumentoscopiaScore,
                OtpPurpose = data.OtpPurpose,
                EmailAddress = data.EmailAddress,
                NorletraPSBioAgencyId = data.NorletraPSBioAgencyId,
                NorletraPSBioAgencyType = data.NorletraPSBioAgencyType,
                NorletraPSBioSource = data.NorletraPSBioSource,
            };

            return model;
        }

        /// <summary>
        /// Builds the detailed agent model and then runs fillInfo, which sets the identity, roles,
        /// authority, service place, status, permissions and contact shared with ToInfo. The
        /// agent's RegistrationAuthority, its CertificationAuthority, its User and its ServicePlace
        /// must all be loaded, since they are read directly.
        /// </summary>
        public RegistrationAgentModel ToModel(RegistrationAgent registrationAgent)
        {
            RegistrationAgentModel model = new()
            {
                CertificationAuthority = ToSummary(registrationAgent.RegistrationAuthority.CertificationAuthority),
                Address = this.ToAddressModel(registrationAgent),
                Identification = registrationAgent.Identification,
                IdentificationExpediter = registrationAgent.IdentificationExpediter,
                IdentificationFederativeUnit = registrationAgent.IdentificationFederativeUnit,
                MotherName = registrationAgent.MotherName,
                SocialName = registrationAgent.SocialName,
                GraphoscopyEntityName = registrationAgent.GraphoscopyEntityName,
                GraphoscopyConclusionDate = registrationAgent.GraphoscopyConclusionDate,
                TrainingEntityName = registrationAgent.TrainingEntityName,
                TrainingConclusionDate = registrationAgent.TrainingConclusionDate,
                TrainingType = registrationAgent.TrainingType,
                EducationLevel = registrationAgent.EducationLevel,
                EducationalInstitution = registrationAgent.EducationalInstitution,
                EducationConclusionYear = registrationAgent.EducationConclusionYear,
                VoterTitleType = registrationAgent.VoterTitleType,
                VoterTitleNumber = registrationAgent.VoterTitleNumber,
                VoterTitleCity = registrationAgent.VoterTitleCity,
                VoterTitleState = registrationAgent.VoterTitleState,
                VoterTitleZone = registrationAgent.VoterTitleZone,
                VoterTitleSection = registrationAgent.VoterTitleSection,
                WorkCardNumber = registrationAgent.WorkCardNumber,
                WorkCardSeries = registrationAgent.WorkCardSeries,
                AllowPresentialIssue = registrationAgent.AllowPresentialIssue,
                AllowVideoConferenceIssue = registrationAgent.AllowVideoConferenceIssue,
                ConfirmationAlwaysRequired = registrationAgent.ConfirmationAlwaysRequired,
                IsEnrolled =  !string.IsNullOrEmpty(registrationAgent.EnrollmentId),
                EnrollmentApproved = registrationAgent.EnrollmentApproved,
                Certificate = registrationAgent.CertificateBlobId == null ? null : new RegistrationAgentCertificateModel
                {
                    IssuerCommonName = registrationAgent.CertificateIssuerCommonName,
                    SerialNumber = registrationAgent.CertificateSerialNumber,
                    IsApproved = registrationAgent.CertificateApproved,
                    File = new()
                    {
                        ContentType = "application/pkix-cert",
                        Id = registrationAgent.CertificateBlobId.Value,
                        Location = accessTicketProvider.GetDownloadLink($"/api/registration-authorities/registration-agents/{registrationAgent.Id}/certificate"),
                        Name = registrationAgent.CertificateBlobId.Value.ToString()
                    }
                },
                AllowCertificationAuthorityConfirmation = registrationAgent.AllowCertificationAuthorityConfirmation,
                FraudPrevention = registrationAgent.FraudPrevention,
            };

            // Runs after the initializer, so fields set by fillInfo are filled last from the same
            // agent.
            fillInfo(model, registrationAgent);

            return model;
        }

        /// <summary>
        /// Lets the base build the user model, then adds identifier and birth date and replaces the
        /// subscription list with a filtered copy.
        /// </summary>
        public override Api.Users.UserModel ToModel(User user, Spa.Engine.SubscriptionSpecifier? subscriptionSpecifier, IEnumerable<Api.Authorization.SubscriptionAccessModel> subAccessModels)
        {
            Api.Users.UserModel model = base.ToModel(user, subscriptionSpecifier, subAccessModels);
            model.Identifier = user.Identifier;
            model.BirthDate = user.BirthDate;

            // filter subAccessModels to only get the ones matching the request subscriptionId
            List<Api.Authorization.SubscriptionAccessModel> filteredSubAccessModels = new();

            // A null access list gives an empty list, never null, so callers can enumerate
            // Subscriptions safely.
            if (subAccessModels != null)
            {
                foreach (var subAccess in subAccessModels)
                {
                    // Without a specifier every access is kept; with one, only accesses whose
                    // SubscriptionId equals its database id remain. For example, accesses for
                    // subscriptions 5 and 7 with a specifier for 5 leave only the access for 5.
                    if (subscriptionSpecifier.HasValue)
                    {
                        if (subAccess.SubscriptionId != subscriptionSpecifier.Value.DbSubscriptionId)
                        {
                            continue;
                        }
                    }

                    filteredSubAccessModels.Add(subAccess);
                }
            }

            model.Subscriptions = filteredSubAccessModels;

            return model;
        }

        /// <summary>
        /// Adds the subscription subtype and, for the two child kinds, summaries of their parents;
        /// other subscription kinds get only the base fields plus Type.
        /// </summary>
        public override Api.Subscriptions.SubscriptionModel ToModel(Site.Entities.Subscription sub)
        {
            Api.Subscriptions.SubscriptionModel model = base.ToModel(sub);
            model.Type = sub.SubType;

            if (sub is Site.Entities.RegistrationAuthority ra)
            {
                // A registration authority with no loaded certification authority leaves
                // ParentCertificationAuthority unset.
                if (ra.CertificationAuthority != null)
                {
                    model.ParentCertificationAuthority = ToSummary(ra.CertificationAuthority);
                }
            }
            else if (sub is ServicePlace sp)
            {
                // For a service place, both parents are read through its registration authority;
                // if that authority is missing neither parent is set, and a missing certification
                // authority leaves only that one null.
                if (sp.RegistrationAuthority != null)
                {
                    model.ParentRegistrationAuthority = ToSummary(sp.RegistrationAuthority);
                    model.ParentCertificationAuthority = sp.RegistrationAuthority.CertificationAuthority != null ? ToSummary(sp.RegistrationAuthority.CertificationAuthority) : null;
                }
            }
            return model;
        }

        /// <summary>
        /// Flattens an order into one CSV row. Every date goes through ToTimeZone with the given
        /// zone, and optional links (holder type, agents, customer account) give null cells.
        /// RegistrationAuthority with its CertificationAuthority, Type, Holder and ValidityPeriod
        /// are read directly and must be present.
        /// </summary>
        public OrderCsvModel ToCsvModel(Order order, TimeZoneInfo timeZone = null)
        {
            var model = new OrderCsvModel
            {
                Id = order.Id,
                Number = order.Number,
                CertificateFormat = order.CertificateFormat,
                HolderTypeId = order.HolderType?.Id,
                HolderTypeName = order.HolderType?.Name,
                CertificationAuthorityId = order.RegistrationAuthority.CertificationAuthority.Id,
                CertificationAuthorityName = order.RegistrationAuthority.CertificationAuthority.Name,
                RegistrationAuthorityId = order.RegistrationAuthority.Id,
                RegistrationAuthorityName = order.RegistrationAuthority.Name,
                CertificateTypeId = order.Type.Id,
                CertificateTypeName = order.Type.Name,
                KeyMediaType = order.KeyMediaType,
                IssueType = order.IssueType,
                Status = order.Status,
                RevocationDate = order.RevocationDate?.ToTimeZone(timeZone),
                MaxConfirmationDate = order.MaxConfirmationDate?.ToTimeZone(timeZone),
                HolderIdentifier = order.Holder.Identifier,
                HolderName = order.Holder.Name,
                HolderOrganizationIdentifier = order.Holder.OrganizationIdentifier,
                HolderOrganizationName = order.Holder.OrganizationName,
                HolderEmailAddress = order.Holder.EmailAddress,
                HolderPhone = order.Holder.Phone,
                HolderAlternativeEmailAddress = order.Holder.AlternativeEmailAddress,
                HolderAlternativePhone = order.Holder.AlternativePhone,
                HolderBirthDate = order.Holder.BirthDateOrNull,
                CryptoDeviceManufacturer = order.CryptoDeviceManufacturer,
                CryptoDeviceModel = order.CryptoDeviceModel,
                CryptoDeviceProvider = order.CryptoDeviceProvider,
                CryptoDeviceSerialNumber = order.CryptoDeviceSerialNumber,
                CertificateValidityStartDate = order.CertificateValidityStartDate?.ToTimeZone(timeZone),
                CertificateValidityEndDate = order.CertificateValidityEndDate?.ToTimeZone(timeZone),
                SaleNumber = order.SaleNumber,
                ValidityYears = order.ValidityPeriod.Years,
                ValidityMonths = order.ValidityPeriod.Months,
                ValidityDays = order.ValidityPeriod.Days,
                Commentary = order.Comment,
                ValidationAgentId = order.ValidationAgent?.Id,
                ValidationAgentName = order.ValidationAgent?.Name,
                ValidationAgentIdentifier = order.ValidationAgent?.Identifier,
                ConfirmationAgentId = order.ConfirmationAgent?.Id,
                ConfirmationAgentName = order.ConfirmationAgent?.Name,
                ConfirmationAgentIdentifier = order.ConfirmationAgent?.Identifier,
                CreationDate = order.CreationDate.ToTimeZone(timeZone),
                UpdateDate = order.UpdateDate.ToTimeZone(timeZone),
                IsArchived = order.IsArchived,
                CustomerAccount = order.CustomerAccount?.Name,
            };

            return model;
        }

        /// <summary>
        /// Unlike most file fields here, FaceBiometrics is built unconditionally, because the
        /// suspect's biometrics blob id is read as a plain value with no null check.
        /// </summary>
        public Api.Suspects.SuspectSummary ToSummary(Suspect suspect)
        {
            return new Api.Suspects.SuspectSummary
            {
                Id = suspect.Id,
                CreationDate = suspect.CreationDate,
                SkinColor = suspect.SkinColor,
                Gender = suspect.Gender,
                ApparentAgeRange = suspect.ApparentAgeRange,
                HairType = suspect.HairType,
                EyeColor = suspect.EyeColor,
                HairColor = suspect.HairColor,
                DisabilityType = suspect.DisabilityType,
                BodySignal = suspect.BodySignal,
                IsTop = suspect.IsTop,
                FaceBiometrics = new FileModel
                {
                    ContentType = suspect.FaceBiometricsMimeType,
                    Id = suspect.FaceBiometricsBlobId,
                    Location = accessTicketProvider.GetDownloadLink($"/api/suspects/{suspect.Id}/face-biometrics"),
                    Name = suspect.FaceBiometricsBlobId.ToString(),
                },
            };
        }

        public Api.Orders.OrderSummary ToSummary(Order order)
        {
            // Starts from an empty summary and lets the shared order fill set every field, the
            // same fill the full order model ends with.
            return fillSummary(order, new Api.Orders.OrderSummary());
        }

        /// <summary>
        /// Fills every order summary field; the full order model reuses it, so a field added here
        /// appears in both. Several values are computed at call time: expiry and lock state use the
        /// time provider, and validation steps and pre-validation use the current SAF and order
        /// options.
        /// </summary>
        private TSummary fillSummary<TSummary>(Order order, TSummary summary) where TSummary : Api.Orders.OrderSummary
        {
            summary.Id = order.Id;
            summary.RegistrationAuthorityId = order.RegistrationAuthorityId;
            summary.CertificateFormat = order.CertificateFormat;
            summary.Number = order.Number;
            summary.Status = order.Status;
            summary.CreationDate = order.CreationDate;
            summary.UpdateDate = order.UpdateDate;
            summary.MaxConfirmationDate = order.MaxConfirmationDate;
            summary.CertificateTypeDescription = order.Type.Name;
            summary.Commentary = order.Comment;
            summary.CompletedValitionSteps = order.CompletedValidationSteps;
            summary.IsExpired = order.IsExpired(this.timeProvider);
            summary.IsArchived = order.IsArchived;
            // The steps depend on whether SAF is enabled and whether holder e-mail validation is
            // on, so changing those options changes the steps reported for existing orders.
            summary.RequiredValidationSteps = order.RequiredValidationSteps(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled);
            summary.PreValidation = ToPreValidationModel(order);
            summary.KeyMediaType = order.KeyMediaType;
            // The lock state is evaluated now against the subject authentication options; only its
            // IsLocked flag reaches the summary.
            summary.IsLocked = order.SubjectLock.GetState(timeProvider, orderConfig.Value.SubjectAuth).IsLocked;
            summary.RevocationDate = order.RevocationDate;
            summary.IssueDate = order.IssueDate;
            summary.HolderIdentifier = order.Holder.Identifier;
            summary.HolderName = order.Holder.Name;
            summary.HolderEmailAddress = order.Holder.EmailAddress;
            summary.HolderEmailAddressVerified = order.Holder.EmailAddressVerified;
            summary.OrganizationIdentifier = order.Holder.OrganizationIdentifier;
            summary.OrganizationName = order.Holder.OrganizationName;
            summary.IssueType = order.IssueType;
            summary.OriginalIssueType = order.OriginalIssueType;
            // The order's own flag counts only when video-conference issue type changes are
            // allowed in the options; otherwise it is forced to false.
            summary.CanChangeIssueType = orderConfig.Value.AllowVideoConferenceIssueTypeChange ? order.CanChangeIssueType : false;
            summary.Validity = this.ToModel(order.ValidityPeriod);
            summary.HolderTypeId = order.HolderTypeId;
            summary.HolderTypeName = order.HolderType?.Name;
            summary.Suspected = order.Suspected;
            summary.IgnoreAutomaticSafMatch = order.IgnoreAutomaticSafMatch;
            summary.WaitingResourcesReasons = order.WaitingResourcesReasons;
            summary.CertificateValidityStartDate = order.CertificateValidityStartDate;
            summary.CertificateValidityEndDate = order.CertificateValidityEndDate;

            return summary;
        }

        /// <summary>
        /// UnlocksIn is the number of milliseconds from now until UnlocksOn, computed by the time
        /// provider at conversion time, so the value shrinks with each later call.
        /// </summary>
        public AuthenticationLockStateModel ToModel(AuthenticationLockState state)
        {
            return new AuthenticationLockStateModel
            {
                IsLocked = state.IsLocked,
                AttemptsRemaining = state.AttemptsRemaining,
                UnlocksIn = timeProvider.GetMillisecondsUntil(state.UnlocksOn),
            };
        }

        /// <summary>
        /// Sets the authority-specific fields, adds the logo when one is stored, and then runs the
        /// shared authority fill for contact, address, links, legal representative and coordinator.
        /// </summary>
        public RegistrationAuthorityModel ToModel(Site.Entities.RegistrationAuthority registrationAuthority, Site.Entities.SubscriptionAccess coordinatorAccess)
        {
            RegistrationAuthorityModel model = new()
            {
                CertificationAuthorityId = registrationAuthority.CertificationAuthorityId,
                CertificationAuthorityName = registrationAuthority.CertificationAuthority.Name,
                Note = registrationAuthority.Note,
                AllowConfirmationAgents = registrationAuthority.AllowConfirmationAgents,
                AllowConfirmationHelp = registrationAuthority.AllowConfirmationHelp,
                ConfirmationAlwaysRequired = registrationAuthority.ConfirmationAlwaysRequired,
            };

            // The logo link carries the storage id in its path, so replacing the logo yields a new
            // URL.
            if (registrationAuthority.LogoStorageId != null)
            {
                model.Logo = new()
                {
                    ContentType = registrationAuthority.LogoMimeType,
                    Id = registrationAuthority.LogoStorageId.Value,
                    Location = accessTicketProvider.GetDownloadLink($"/api/registration-authorities/{registrationAuthority.Id}/logo/{registrationAuthority.LogoStorageId}"),
                    Name = registrationAuthority.LogoName
                };
            }

            // The coordinator access must be non-null, because the shared fill reads its Agent.
            fillModel(model, registrationAuthority, coordinatorAccess);

            return model;
        }

        public Melsano.AmpliaRegNg.Api.People.PersonModel ToModel(Responsible responsible)
        {
            Api.People.PersonModel model = new();
            // The shared person fill reads Id, Name, Identifier, BirthDate and contact, so a null
            // responsible fails here.
            fillModel(model, responsible);

            return model;
        }

        /// <summary>
        /// Shared by the responsible and legal-representative conversions; any person type that
        /// exposes these members and a contact can be filled.
        /// </summary>
        private void fillModel(Api.People.PersonModel model, IPerson person)
        {
            model.Id = person.Id;
            model.Name = person.Name;
            model.Identifier = person.Identifier;
            model.BirthDate = person.BirthDate;
            model.Contact = this.ToContactModel(person);
        }

        /// <summary>
        /// Sets the identification fields, then the shared person fill adds id, name, identifier,
        /// birth date and contact.
        /// </summary>
        public LegalRepresentantModel ToModel(LegalRepresentant legalRepresentant)
        {
            var model = new LegalRepresentantModel
            {
                Responsability = legalRepresentant.Responsability,
                Identification = legalRepresentant.Identification,
                IdentificationExpediter = legalRepresentant.IdentificationExpediter,
                IdentificationFederativeUnit = legalRepresentant.IdentificationFederativeUnit,
            };

            fillModel(model, legalRepresentant);

            return model;
        }

        public Api.Users.UserDisplayModel ToUserDisplayModel(User user)
        {
            Api.Users.UserDisplayModel model = new();
            fillUserDisplayModel(user, model);

            return model;
        }

        /// <summary>
        /// Builds only the shared holder fields, with no files, using the parameter type the caller
        /// names for the holder's format.
        /// </summary>
        public HolderInfoModel<TParams> ToInfoModel<TParams>(Site.Entities.Holder holder) where TParams : class
        {
            var model = new HolderInfoModel<TParams>();
            this.fillInfoModel(model, holder);

            return model;
        }

        /// <summary>
        /// Needs the authority's CertificationAuthority and LegalRepresentant loaded, as both are
        /// converted directly.
        /// </summary>
        public RegistrationAuthorityInfoModel ToInfoModel(Site.Entities.RegistrationAuthority registrationAuthority)
        {
            return new()
            {
                Id = registrationAuthority.Id,
                Name = registrationAuthority.Name,
                CertificationAuthority = ToSummary(registrationAuthority.CertificationAuthority),
                LegalRepresentant = this.ToModel(registrationAuthority.LegalRepresentant),
            };
        }

        /// <summary>
        /// Each file gets the same validation list and keeps only the validations that point at it;
        /// the files list must be non-null, while the validation list may be null.
        /// </summary>
        public HolderModel<TParams> ToModel<TParams>(Site.Entities.Holder holder, List<Site.Entities.HolderFile> files, List<Site.Entities.DocumentValidation> documentValidations = null) where TParams : class
        {
            var model = new HolderModel<TParams>
            {
                Files = files.ConvertAll(d => this.ToModel(d, documentValidations)),
                IsPristine = holder.IsPristine,
            };

            fillInfoModel(model, holder);

            return model;
        }

        /// <summary>
        /// Holder parameters and the state table both come from the service for the holder's order
        /// format, so holder.Order must be loaded.
        /// </summary>
        private void fillInfoModel<TParams>(HolderInfoModel<TParams> model, Site.Entities.Holder holder) where TParams : class
        {
            model.Id = holder.Id;
            // A default birth date becomes null, so an unset date never reaches the client as a
            // real date.
            model.BirthDate = holder.BirthDate is var hBirthDate && hBirthDate != default ? holder.BirthDate : null;
            model.Parameters = this.certificateFormatServiceProvider.GetService(holder.Order.CertificateFormat).GetHolderParameters<TParams>(holder);
            model.Contact = ToContactModel(holder);
            model.Address = ToAddressModel(holder, holder.Order.CertificateFormat);
        }

        /// <summary>
        /// The summary gets the shared subscription fields plus type and opening hours.
        /// </summary>
        public ServicePlaceSummary ToSummary(ServicePlace servicePlace)
        {
            var summary = new ServicePlaceSummary();
            this.fillServicePlaceSummary(summary, servicePlace);

            return summary;
        }

        /// <summary>
        /// Shared by ToSummary and the paginated search model, so both carry the same base fields
        /// and hours.
        /// </summary>
        private void fillServicePlaceSummary(ServicePlaceSummary summary, ServicePlace servicePlace)
        {
            this.fillSummary(summary, servicePlace);
            summary.Type = servicePlace.Type;
            summary.StartTimeMinutes = servicePlace.StartTimeMinutes;
            summary.EndTimeMinutes = servicePlace.EndTimeMinutes;
        }

        /// <summary>
        /// Fills the fields every subscription summary shares, including the action permissions
        /// derived from the entity's state.
        /// </summary>
        private void fillSummary(Api.Subscriptions.SubscriptionSummary summary, Site.Entities.Subscription subscription)
        {
            summary.Id = subscription.Id;
            summary.Name = subscription.Name;
            summary.City = subscription.City;
            summary.State = subscription.StateCode;
            summary.Status = subscription.Status;
            summary.CreationDate = subscription.CreationDate;
            summary.Permissions = ToPermissions(subscription);
        }

        /// <summary>
        /// Computes the caller's permissions, builds the order-specific fields and finishes with
        /// the shared summary fill. File fields are set only when their storage id exists; holder
        /// files and validations come from the caller. documentValidations must be non-null here,
        /// because it is enumerated directly.
        /// </summary>
        public OrderModel<TOrderParams, THolderParams> ToModel<TOrderParams, THolderParams>(Order order, Site.Entities.Agent agent, System.Security.Claims.ClaimsPrincipal claims, List<Site.Entities.HolderFile> holderFiles, List<Site.Entities.DocumentValidation> documentValidations, bool canCurrentlyBeIssuedByAgents) where TOrderParams : class where THolderParams : class
        {
            IEnumerable<Api.Permissions> permissions = roleAuthorizationService.GetPermissions(claims, order);

            OrderModel<TOrderParams, THolderParams> model = new()
            {
                CanArchive = order.CanArchive(timeProvider),
                CanUnlinkConfirmation = order.CanUnlinkConfirmation,
                CanUnlinkValidation = order.CanUnlinkValidation,
                Holder = this.ToModel<THolderParams>(order.Holder, holderFiles, documentValidations),
                SignedValidationAgreement = order.SignedValidationAgreementStorageId != null ? getSignedValidationAgreementFileModel(order) : null,
                Agreement = order.AgreementStorageId != null ? getAgreementFileModel(order) : null,
                AgreementSignature = order.AgreementSignatureStorageId != null ? getAgreementSignatureFileModel(order) : null,
                Parameters = this.certificateFormatServiceProvider.GetService(order.CertificateFormat).GetOrderParameters<TOrderParams>(order),
                ConfirmationAgent = order.ConfirmationAgent != null ? ToUserDisplayModel(order.ConfirmationAgent) : null,
                ValidationAgent = order.ValidationAgent != null ? ToUserDisplayModel(order.ValidationAgent) : null,
                HasIssueKey1 = !string.IsNullOrEmpty(order.ProtectedIssueKey1),
                HasIssueKey2 = !string.IsNullOrEmpty(order.ProtectedIssueKey2),
                CanStartValidation = ((order.Status == OrderStatus.Submitted || (order.Status == OrderStatus.Validating && order.ValidationAgent.Id == agent?.Id)) && permissions.Contains(Api.Permissions.OrderValidating)),
                CanIssueByAgentBeforeApproval = order.Type.CanIssueByAgentBeforeApproval,
                CanAgentIssue = canCurrentlyBeIssuedByAgents ? (agent?.Id == order.ValidationAgentId) : false,
                ValidationIbgeCode = order.ValidationIbgeCode,
                Dossier = order.DossierStorageId != null ? getDossierFileModel(order) : null,
                AdditionalDossier = order.AdditionalDossierStorageId != null ? getConfirmationDossierFileModel(order) : null,
                RevocationDocument = order.RevocationDocumentStorageId != null ? getRevocationDocumentFileModel(order) : null,
                IsIssued = order.AmpliaCertificateId != null,
                CryptoDeviceProvider = order.CryptoDeviceProvider,
                CryptoDeviceManufacturer = order.CryptoDeviceManufacturer,
                CryptoDeviceModel = order.CryptoDeviceModel,
                CryptoDeviceSerialNumber = order.CryptoDeviceSerialNumber,
                CertificateDownloadUrl = order.AmpliaCertificateId != null ? accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/certificate") : null,
                Type = ToSummary(order.Type),
                Csr = order.CsrStorageId != null ? getCsrDocumentFileModel(order) : null,
                CustomerAccount = order.CustomerAccount != null ? ToSummary(order.CustomerAccount) : null,
                RegistrationAuthority = ToRegistrationAuthoritySummary(order.RegistrationAuthority),
                OriginalRegistrationAuthority = order.OriginalRegistrationAuthority != null ? ToRegistrationAuthoritySummary(order.OriginalRegistrationAuthority) : null,
                VideoConference = order.ActiveVideoConference != null ? ToModel(order.ActiveVideoConference) : null,
                VideoIdentification = order.VideoIdentificationSessionId != null ? getVideoIdentificationFileModel(order) : null,
                SaleNumber = order.SaleNumber,
                Liveness = order.LivenessSessionCount > 0 || order.LivenessCount > 0 || order.LivenessBypassed ? ToLivenessModel(order) : null,
                FaceAuthentication = ToFaceAuthenticationModel(order),
                CanCancel = order.CanCancel,
                CanForcePendency = order.CanForcePendency,
                ConfirmationRequirementReasons = order.ConfirmationRequirementReasons,
                SafSearchByOrderDataReport = order.SafSearchByOrderDataStorageId != null ? getSafSearchByOrderDataFileModel(order) : null,
                SafSearchByQueryReport = order.SafSearchByQueryStorageId != null ? getSafSearchByQueryFileModel(order) : null,
                MachineName = order.MachineName,
                MachineUserName = order.MachineUserName,
                Alert = order.Alert,
                DocumentValidations = documentValidations.Select(ToModel).ToList(),
                WasEverPending = order.WasEverPending,
            };

            // The shared summary fill runs last and writes the common summary fields into this
            // model.
            return this.fillSummary(order, model);
        }

        /// <summary>
        /// Called only when a video identification session exists, since the session id is read
        /// with .Value; the report and the video file are each optional.
        /// </summary>
        private VideoIdentificationModel getVideoIdentificationFileModel(Order order)
        {
            var videoIdentificationModel = new VideoIdentificationModel();
            videoIdentificationModel.SessionId = order.VideoIdentificationSessionId.Value;
            videoIdentificationModel.Report = order.VideoIdentificationReportBlobId != null ? new FileModel()
            {
                Id = order.VideoIdentificationReportBlobId.Value,
                Name = $"{fileNames.Value.VideoIdentificationReport}.pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/video-identification/report"),
                ContentType = "application/pdf"
            } : null;

            videoIdentificationModel.File = order.VideoIdentificationBlobId != null ? new FileModel()
            {
                Id = order.VideoIdentificationBlobId.Value,
                Name = $"{fileNames.Value.VideoIdentification}.mp4",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/video-identification/file"),
                ContentType = "video/mp4"
            } : null;

            // HasData reports only whether a response blob is stored; the response itself is not
            // included.
            videoIdentificationModel.HasData = order.VideoIdentificationResponseBlobId != null;
            videoIdentificationModel.WaivedCriteriaAcceptance = order.VideoIdentificationWaivedCriteriaAcceptance;

            return videoIdentificationModel;
        }

        /// <summary>
        /// Each flag is computed from the order with the current SAF and order options; exhausted
        /// means zero or fewer attempts remain.
        /// </summary>
        public PreValidationModel ToPreValidationModel(Site.Entities.Order order)
        {
            return new PreValidationModel
            {
                PhotoRequired = order.RequiresPreValidationPhoto(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled, orderConfig.Value.BiometricCollectionType),
                BiometricsCaptured = order.HasCapturedHolderBiometrics(orderConfig.Value.BiometricCollectionType),
                LivenessAttemptsExhausted = order.GetPreValidationLivenessAttemptsRemaining(orderConfig.Value.PreValidationLivenessMaxAttempts) <= 0,
                DocumentRequired = order.RequiresPreValidationDocument(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled, orderConfig.Value.BiometricCollectionType),
                DocumentCaptured = order.PreValidationDocumentCaptured,
                DocumentAttemptsExhausted = order.GetPreValidationDocumentAttemptsRemaining(orderConfig.Value.PreValidationDocumentMaxAttempts) <= 0,
                DocumentFaceMatched = order.PreValidationDocumentFaceMatched,
                PendingAnalyses = order.RequiresPreValidationPhoto(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled, orderConfig.Value.BiometricCollectionType) ? order.GetPendingPreValidationAnalyses() : [],
            };
        }

        public FaceAuthenticationModel ToFaceAuthenticationModel(Order order)
        {
            FaceAuthenticationModel faceAuthenticationModel = new()
            {
                Required = order.RequiresVideoConferenceFaceAuthentication,
                SessionId = order.FaceAuthenticationSessionId,
                Succeeded = order.FaceAuthenticationSucceeded,
                Date = order.FaceAuthenticationDate,
                Count = order.FaceAuthenticationCount,
                AttemptsRemaining = order.GetFaceAuthenticationAttemptsRemaining(orderConfig.Value.VideoConferenceFaceAuthenticationMaxAttempts),
            };

            // The trail link exists only once a face authentication session has been started.
            faceAuthenticationModel.TrailUrl = order.FaceAuthenticationSessionId != null ? accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/video-conference/face-authentication/trail") : null;

            return faceAuthenticationModel;
        }

        /// <summary>
        /// Each trail URL is present only when its own session or storage id is set, so a legacy
        /// order can have a legacy trail with no current one.
        /// </summary>
        public LivenessModel ToLivenessModel(Order order)
        {
            var livenessModel = new LivenessModel
            {
                SessionId = order.LivenessSessionId,
                Bypassed = order.LivenessBypassed,
            };

            livenessModel.TrailUrl = order.LivenessSessionId != null
                    ? accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/liveness-trail")
                    : null;

            livenessModel.LegacyTrailUrl = order.LivenessTrailStorageId != null
                ? accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/liveness-trail/legacy")
                : null;

            livenessModel.DocumentCaptureTrailUrl = order.PreValidationDocumentMatchSessionId != null
                ? accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/pre-validation/document-capture/trail")
                : null;

            livenessModel.Count = order.LivenessCount;
            livenessModel.LastImageUrl = getLastLivenessImageUrl(order);
            // Bypass is offered once the attempt count reaches the configured tries; with a limit
            // of 3, a count of 3 allows bypass and 2 does not.
            livenessModel.CanBypass = order.LivenessCount >= orderConfig.Value.LivenessTriesBeforeBypass;
            livenessModel.Succeeded = order.LivenessSucceeded;
            livenessModel.Date = order.LivenessDate;

            return livenessModel;
        }

        /// <summary>
        /// A successful current session is preferred; otherwise the last stored legacy image is
        /// used; otherwise null. A session that has not succeeded, with a legacy image stored,
        /// gives the legacy link.
        /// </summary>
        private string getLastLivenessImageUrl(Order order)
        {
            if (order.LivenessSessionId != null && order.LivenessSucceeded)
            {
                return accessTicketProvider.GetDownloadLink($"/api/orders/liveness-sessions/{order.LivenessSessionId.Value}");
            }
            else if (order.LivenessLastImageStorageId != null)
            {
                return accessTicketProvider.GetDownloadLink($"/api/orders/liveness-images/{order.LivenessLastImageStorageId.Value}/legacy");
            }

            return null;
        }

        /// <summary>
        /// Uses the uploaded CSR file name when there is one, else the configured default name; the
        /// storage id must be set, because .Value is read.
        /// </summary>
        private FileModel getCsrDocumentFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.CsrStorageId.Value,
                Name = !String.IsNullOrEmpty(order.CsrFileName) ? order.CsrFileName : fileNames.Value.Csr,
                ContentType = "text/plain",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/csr"),
            };
        }

        /// <summary>
        /// Adds the certification authority id, corporate name and CNPJ, then the shared summary
        /// fill sets id, name, location, status and permissions.
        /// </summary>
        public RegistrationAuthoritySummary ToRegistrationAuthoritySummary(Site.Entities.RegistrationAuthority registrationAuthority)
        {
            RegistrationAuthoritySummary summary = new()
            {
                CertificationAuthorityId = registrationAuthority.CertificationAuthorityId,
                CorporateName = registrationAuthority.CorporateName,
                Cnpj = registrationAuthority.Cnpj,
            };

            fillSummary(summary, registrationAuthority);

            return summary;
        }

        /// <summary>
        /// This and the following file helpers read their storage id with .Value, so each is called
        /// only after the caller has checked that id for null, as the order conversion does.
        /// </summary>
        private FileModel getDossierFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.DossierStorageId.Value,
                Name = fileNames.Value.Dossier,
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/dossier"),
            };
        }

        private FileModel getConfirmationDossierFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.AdditionalDossierStorageId.Value,
                Name = $"{fileNames.Value.AdditionalDossier}.pdf",
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/additional-dossier"),
            };
        }

        /// <summary>
        /// Reads the recording id with .Value, so it is called only when the conference has a
        /// recording; the link uses the conference's order number, so the Order must be loaded.
        /// </summary>
        private FileModel getVideoConferenceFile(VideoConference videoConference)
        {
            return new FileModel()
            {
                Id = videoConference.GetRecordingId().Value,
                Name = $"{fileNames.Value.VideoConference}.mp4",
                ContentType = "video/mp4",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{videoConference.Order.Number}/video-conference"),
            };
        }

        private FileModel getRevocationDocumentFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.RevocationDocumentStorageId.Value,
                Name = fileNames.Value.RevocationRequestLetter,
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/revocation-document"),
            };
        }

        private FileModel getSignedValidationAgreementFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.SignedValidationAgreementStorageId.Value,
                Name = fileNames.Value.SignedValidationAgreement,
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/validation/agreement"),
            };
        }

        private FileModel getAgreementFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.AgreementStorageId.Value,
                Name = fileNames.Value.Agreement,
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/agreement"),
            };
        }

        private FileModel getAgreementSignatureFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.AgreementSignatureStorageId.Value,
                Name = fileNames.Value.AgreementSignature,
                ContentType = "text/plain",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/agreement/signature"),
            };
        }

        private FileModel getSafSearchByQueryFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.SafSearchByQueryStorageId.Value,
                Name = fileNames.Value.SafSearchReportByQuery,
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/saf-report-by-query"),
            };
        }

        private FileModel getSafSearchByOrderDataFileModel(Order order)
        {
            return new FileModel()
            {
                Id = order.SafSearchByOrderDataStorageId.Value,
                Name = fileNames.Value.SafSearchReportByOrderData,
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/saf-report-by-order-data"),
            };
        }

        /// <summary>
        /// The file name is the configured pattern with the localized validation type inserted
        /// through String.Format; the file Id is the validation's own id.
        /// </summary>
        private FileModel getDocumentValidationReportFileModel(Site.Entities.DocumentValidation documentValidation)
        {
            return new FileModel()
            {
                Id = documentValidation.Id,
                Name = String.Format(fileNames.Value.DocumentValidationReport, localizer[documentValidation.Type.ToString()]),
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/validations/{documentValidation.Id}/report"),
            };
        }

        /// <summary>
        /// A validation belongs to a file when its back, front, biometric reference or QR-code id
        /// equals the file id. A null list gives no validations.
        /// </summary>
        public Api.Holders.HolderFileModel ToModel(Site.Entities.HolderFile holderFile, List<Site.Entities.DocumentValidation> documentValidations = null)
        {
            var validations = documentValidations?.Where(dv => dv.DocumentBackId == holderFile.Id || dv.DocumentFrontId == holderFile.Id || dv.BiometricReferenceId == holderFile.Id || dv.DocumentQRCodeId == holderFile.Id) ?? [];
            var hasValidations = validations.Any();

            var holderFileModel = new Api.Holders.HolderFileModel
            {
                Id = holderFile.Id,
                Name = holderFile.FileName,
                ContentType = holderFile.MimeType,
                Geolocation = holderFile.Geolocation != null ? ToModel(holderFile.Geolocation) : null,
                Location = accessTicketProvider.GetDownloadLink($"/api/holders/{holderFile.HolderId}/files/{holderFile.Id}"),
                Type = holderFile.Type,
                Subtype = holderFile.Subtype,
                DocumentPart = holderFile.DocumentPart,
                HasValidations = hasValidations,
                Validated = hasValidations && validations.All(v => v.Status == DocumentValidationStatus.Succeeded),
                DocumentValidations = validations.Select(ToModel).ToList(),
            };

            return holderFileModel;
        }

        public Api.GeolocationModel ToModel(Site.Entities.Geolocation geolocation)
        {
            var model = new Api.GeolocationModel
            {
                Latitude = geolocation.Latitude,
                Longitude = geolocation.Longitude,
                Accuracy = geolocation.Accuracy
            };

            return model;
        }

        /// <summary>
        /// Adds corporate name and CNPJ to the shared subscription summary fields.
        /// </summary>
        public Api.Authorities.AuthoritySummary ToSummary(Site.Entities.Authority authority)
        {
            var summary = new Api.Authorities.AuthoritySummary
            {
                CorporateName = authority.CorporateName,
                Cnpj = authority.Cnpj,
            };
            fillSummary(summary, authority);

            return summary;
        }

        /// <summary>
        /// Fills the fields shared by service-place and authority models. Responsible must be
        /// loaded, because the person fill reads its members; the parent id comes from the
        /// specifier's value.
        /// </summary>
        private void fillBaseSubscriptionModel(Api.Subscriptions.BaseSubscriptionModel model, Site.Entities.Subscription sub)
        {
            model.Id = sub.Id;
            model.Name = sub.Name;
            model.Status = sub.Status;
            model.DispatchDate = sub.DispatchDate;
            model.CorporateName = sub.CorporateName;
            model.Contact = ToContactModel(sub);
            model.Address = ToAddressModel(sub);
            model.Responsible = ToModel(sub.Responsible);
            model.Permissions = ToPermissions(sub);
            model.ParentSubscriptionId = sub.ParentSubscriptionSpecifier.Specifier;

        }

        /// <summary>
        /// Each flag reflects what the entity's current status allows, so the client can show or
        /// hide actions without asking again.
        /// </summary>
        public Api.Subscriptions.SubscriptionActionPermissions ToPermissions(Site.Entities.Subscription sub)
        {
            var model = new Api.Subscriptions.SubscriptionActionPermissions
            {
                Enable = sub.CanEnable,
                Disable = sub.CanDisable,
                Suspend = sub.CanSuspend,
                ApproveAccreditation = sub.CanApproveAccreditation,
                CancelAccreditation = sub.CanCancelAccreditation,
                Update = sub.CanUpdate,
            };

            return model;
        }

        /// <summary>
        /// Copies the service-place fields and regulation block, adds the parent authority info,
        /// and then fills the shared subscription fields. The registration authority, its
        /// certification authority and its legal representative must be loaded.
        /// </summary>
        public ServicePlaceModel ToModel(ServicePlace sp)
        {
            Api.ServicePlaces.ServicePlaceModel model = new()
            {
                Type = sp.Type,
                Latitude = sp.Latitude,
                Longitude = sp.Longitude,
                IbgeCode = sp.IbgeCode,
                AmbientType = sp.AmbientType,
                StartTimeMinutes = sp.StartTimeMinutes,
                EndTimeMinutes = sp.EndTimeMinutes,
                ServiceNote = sp.ServiceNote,
                AllowApiVisualization = sp.AllowApiVisualization,
                Regulation = new()
                {
                    OfficeNumber = sp.RegulationOfficeNumber,
                    Date = sp.RegulationDate,
                    SenderEntity = sp.RegulationSenderEntity,
                    ProcessNumber = sp.RegulationProcessNumber,
                    IsDeferred = sp.IsRegulationDeferred,
                    Note = sp.RegulationNote,
                },
                RegistrationAuthority = ToInfoModel(sp.RegistrationAuthority),
                ConfirmationAlwaysRequired = sp.ConfirmationAlwaysRequired
            };

            fillBaseSubscriptionModel(model, sp);

            return model;
        }

        /// <summary>
        /// Adds the parent authority's CNPJ and name and reuses the service-place summary fill, so
        /// search rows match the plain summary.
        /// </summary>
        public Api.ServicePlaces.ServicePlacePaginatedSearchModel ToPaginatedSearchModel(ServicePlace servicePlace)
        {
            var servicePlacePaginatedSearchModel = new Api.ServicePlaces.ServicePlacePaginatedSearchModel
            {
                RegistrationAuthorityCnpj = servicePlace.RegistrationAuthority.Cnpj,
                RegistrationAuthorityName = servicePlace.RegistrationAuthority.Name,
            };

            this.fillServicePlaceSummary(servicePlacePaginatedSearchModel, servicePlace);

            return servicePlacePaginatedSearchModel;
        }

        public Api.Contact.ContactModel ToContactModel(Site.Entities.IContact contact)
        {
            return new()
            {
                Phone = contact.Phone,
                AlternativePhone = contact.AlternativePhone,
                EmailAddress = contact.EmailAddress,
                AlternativeEmailAddress = contact.AlternativeEmailAddress
            };
        }

        /// <summary>
        /// The state table comes from the given certificate format's service, or from the flavour
        /// service when no format is passed. State is null when the code is empty or absent from
        /// that table, so an unknown code gives a null state rather than an error.
        /// </summary>
        public Api.Addresses.AddressModel ToAddressModel(Site.Entities.IAddress address, CertificateFormats? certificateFormat = null)
        {
            Dictionary<string, Api.Addresses.StateModel> states = certificateFormat != null 
                ? this.certificateFormatServiceProvider.GetService((CertificateFormats)certificateFormat).States 
                : this.flavourService.States;

            return new()
            {
                Country = address.Country,
                ZipCode = address.ZipCode,
                Street = address.Street,
                Number = address.AddressNumber,
                District = address.District,
                Complement = address.AddressComplement,
                City = address.City,
                State = !string.IsNullOrEmpty(address.StateCode) && states.ContainsKey(address.StateCode)
                        ? states[address.StateCode] : null
            };
        }

        /// <summary>
        /// Adds the remote CA id and segregation flag, the logo when stored, then the shared
        /// authority fill.
        /// </summary>
        public CertificationAuthorityModel ToModel(Site.Entities.CertificationAuthority certificationAuthority, Site.Entities.SubscriptionAccess coordinatorAccess)
        {
            CertificationAuthorityModel model = new()
            {
                AmpliaCaId = certificationAuthority.AmpliaCaId,
                AllowConfirmationSegregation = certificationAuthority.AllowConfirmationSegregation,
            };
            
            if (certificationAuthority.LogoStorageId != null)
            {
                model.Logo = new()
                {
                    ContentType = certificationAuthority.LogoMimeType,
                    Id = certificationAuthority.LogoStorageId.Value,
                    Location = accessTicketProvider.GetDownloadLink($"/api/certification-authorities/{certificationAuthority.Id}/logo/{certificationAuthority.LogoStorageId}"),
                    Name = certificationAuthority.LogoName
                };
            }

            fillModel(model, certificationAuthority, coordinatorAccess);

            return model;
        }

        /// <summary>
        /// Fills shared subscription fields, the public links, legal representative and
        /// coordinator; coordinatorAccess must be non-null, and its Agent is cast to User, so a
        /// non-user agent gives a null user.
        /// </summary>
        private void fillModel(Api.Authorities.AuthorityModel model, Site.Entities.Authority authority, Site.Entities.SubscriptionAccess coordinatorAccess)
        {
            fillBaseSubscriptionModel(model, authority);
            model.ProcessNumber = authority.ProcessNumber;
            model.CertificateRenewalLink = authority.CertificateRenewalLink;
            model.OnlineEmissionLink = authority.OnlineEmissionLink;
            model.RevocationLink = authority.RevocationLink;
            model.RepositoryLink = authority.RepositoryLink;
            model.SiteLink = authority.SiteLink;
            model.CloudEmissionLink = authority.CloudEmissionLink;
            model.LegalRepresentant = this.ToModel(authority.LegalRepresentant);
            model.Coordinator = this.ToModel(coordinatorAccess.Agent as User, coordinatorAccess);
            model.Cnpj = authority.Cnpj;
            model.DeviceAuditEnabled = authority.DeviceAuditEnabled;
        }

        /// <summary>
        /// The contact comes from the subscription access, not from the user, so the same user can
        /// show different contacts per subscription.
        /// </summary>
        public Api.Users.UserContactDisplayModel ToModel(User user, Site.Entities.SubscriptionAccess subscriptionAccess)
        {
            Api.Users.UserContactDisplayModel contactModel = new() { Contact = this.ToContactModel(subscriptionAccess) };
            this.fillUserDisplayModel(user, contactModel);

            return contactModel;
        }

        private void fillUserDisplayModel(User user, Api.Users.UserDisplayModel model)
        {
            model.Id = user.Id;
            model.Identifier = user.Identifier;
            model.Name = user.Name;
            // A default birth date becomes null, matching the holder conversion.
            model.BirthDate = user.BirthDate is var birthDate && birthDate != default ? birthDate : null;
        }

        /// <summary>
        /// Flattens order options for the client: time spans become whole milliseconds (a 2-day
        /// deadline gives 172800000), and flags come from this object plus the SAF, query and
        /// document-analysis options.
        /// </summary>
        public OrderConfigModel ToModel(OrderConfig orderConfig, List<CertificateFormats> certificateFormats
            , List<string> holderFileTypes
            , RfbQueryConfig rfbQueryConfig
            , HolderFileTypesConfig holderFileTypesConfig
        )
        {
            return new OrderConfigModel
            {
                MaxConfirmationDeadline = (long)orderConfig.MaxConfirmationDeadline.TotalMilliseconds,
                MinConfirmationDeadline = (long)orderConfig.MinConfirmationDeadline.TotalMilliseconds,
                CertificateFormats = certificateFormats,
                AllowUserCreateOrder = orderConfig.AllowUserCreateOrder,
                IssuePasswordLength = orderConfig.IssuePasswordLength,
                IssueUrls = Enum.GetValues(typeof(KeyMediaTypes)).Cast<KeyMediaTypes>().Distinct().ToDictionary(t => t, t => urlProvider.TryGetIssueUrl(t, null, out var url) ? url : null),
                PendencyReasons = orderConfig.PendencyReasonsList(safConfig.Value.Enabled),
                DeclineReasons = orderConfig.DeclineReasonsList,
                RevocationReasons = orderConfig.RevocationReasonsList,
                PublicSearchEnabled = orderConfig.PublicSearchEnabled,
                HolderFileTypes = holderFileTypes,
                ConfirmationRequirementMode = orderConfig.ConfirmationRequirementMode,
                RfbQueryEnabled = rfbQueryConfig.IsEnabled(),
                IssueBeforeApprovalEnabled = orderConfig.IssueBeforeApprovalEnabled,
                ValidationStepEnabled =
                    acertpixConfig.Value.DocumentoscopiaScore.IsConfigured()
                    || acertpixConfig.Value.DocumentoscopiaLite.IsConfigured()
                    || acertpixConfig.Value.DocumentoscopiaPro.IsConfigured()
                    || (orderConfig.FaceValidationProvider == FaceValidationProviders.Serpro),
                SaleNumberEnabled = orderConfig.SaleNumberEnabled,
                SaleNumberRequired = orderConfig.SaleNumberRequired,
                CustomNumbersEnabled = orderConfig.CustomNumbersEnabled,
                ExtraHolderFileTypes = holderFileTypesConfig.ExtraTypes,
                BiometricCollectionType = orderConfig.BiometricCollectionType,
                DeliveryMethodDescriptionForIssueKey1 = orderConfig.DeliveryMethodDescriptionForIssueKey1,
                DeliveryMethodDescriptionForIssueKey2 = orderConfig.DeliveryMethodDescriptionForIssueKey2,
                LivenessEnabled = orderConfig.LivenessEnabled,
                BrazilIdentificationFieldMode = orderConfig.BrazilIdentificationFieldMode,
                EnableValidationReverseGeolocation = orderConfig.EnableValidationReverseGeolocation,
                EnableConfirmationUpdateDocuments = orderConfig.EnableConfirmationUpdateDocuments,
                DisableIssueKey1 = orderConfig.DisableIssueKey1,
                AllowValidationAcrossRegistrationAuthorities = orderConfig.AllowValidationAcrossRegistrationAuthorities,
                HolderEmailValidationEnabled = orderConfig.HolderEmailValidationEnabled,
            };
        }

        /// <summary>
        /// Fills only the shared agent fields, the same ones the detailed agent model receives.
        /// </summary>
        public RegistrationAgentInfo ToInfo(RegistrationAgent registrationAgent)
        {
            var info = new RegistrationAgentInfo();
            fillInfo(info, registrationAgent);
            return info;
        }

        public RegistrationAgentPermissions ToPermissions(RegistrationAgent registrationAgent)
        {
            return new()
            {
                Approve = registrationAgent.CanApprove,
                Cancel = registrationAgent.CanCancel,
                Disable = registrationAgent.CanDisable,
                Enable = registrationAgent.CanEnable,
                Suspend = registrationAgent.CanSuspend,
                Update = registrationAgent.CanUpdate,
                ApproveRegulation = registrationAgent.CanApproveRegulation && Classes.Util.HasCompletedInitialAuthentication(registrationAgent, appGeneralConfig.Value.AgentCertificateEnabled)
            };
        }

        /// <summary>
        /// Role flags come from type checks on the agent's role objects; RegistrationAuthority,
        /// ServicePlace and User must be loaded, because each is converted directly.
        /// </summary>
        private void fillInfo(RegistrationAgentInfo info, RegistrationAgent registrationAgent)
        {
            info.Id = registrationAgent.Id;
            info.User = ToUserDisplayModel(registrationAgent.User);
            info.IsConfirmationAgent = registrationAgent.Roles.Any(r => r is Api.Roles.ConfirmationAgent);
            info.IsValidationAgent = registrationAgent.Roles.Any(r => r is Api.Roles.ValidationAgent);
            info.RegistrationAuthority = ToSummary(registrationAgent.RegistrationAuthority);
            info.ServicePlace = ToSummary(registrationAgent.ServicePlace);
            info.CreationDate = registrationAgent.CreationDate;
            info.Status = registrationAgent.Status;
            info.Permissions = ToPermissions(registrationAgent);
            info.Contact = ToContactModel(registrationAgent);
            info.FraudPrevention = registrationAgent.FraudPrevention;
            info.AllowCertificationAuthorityConfirmation = registrationAgent.AllowCertificationAuthorityConfirmation;
        }

        public Api.Holders.HolderSummary ToSummary(Site.Entities.Holder holder)
        {
            return new Api.Holders.HolderSummary
            {
                Id = holder.Id,
                Name = holder.Name
            };
        }

        /// <summary>
        /// Each flag asks the device whether that action is allowed in its current state.
        /// </summary>
        public DeviceActionPermissions ToPermissions(Device device)
        {
            return new()
            {
                Enable = device.CanPerformAction(DeviceActionTypes.Enable),
                Disable = device.CanPerformAction(DeviceActionTypes.Disable),
                Suspend = device.CanPerformAction(DeviceActionTypes.Suspend),
                Cancel = device.CanPerformAction(DeviceActionTypes.Cancel),
                Approve = device.CanPerformAction(DeviceActionTypes.Approve),
            };
        }

        public DeviceSummary ToSummary(Device device)
        {
            // The shared device fill sets ids, status, alias, dates and permissions.
            return this.fillSummary(device, new DeviceSummary());
        }

        /// <summary>
        /// Audit due date and status are computed now with the audit options;
        /// RegistrationAuthority, RegistrationAgent and ServicePlace must be loaded, since all
        /// three are converted.
        /// </summary>
        public DeviceModel ToModel(Device device)
        {
            return this.fillSummary(device, new DeviceModel
            {
                AuditDate = device.AuditDate,
                AuditDueDate = device.GetAuditDueDate(),
                AuditStatus = device.GetAuditStatus(timeProvider, auditConfig.Value),
                Latitude = device.Latitude,
                Longitude = device.Longitude,
                Accuracy = device.Accuracy,
                UserAgent = device.UserAgent,
                IpAddress = device.IpAddress,
                CertificateThumbprint = device.CertificateThumbprint,
                RegistrationAuthority = this.ToSummary(device.RegistrationAuthority),
                RegistrationAgent = this.ToInfo(device.RegistrationAgent),
                ServicePlace = this.ToSummary(device.ServicePlace)
            });
        }

        /// <summary>
        /// Shared by the device summary and model, so both carry the same ids and permissions.
        /// </summary>
        private TSummary fillSummary<TSummary>(Device device, TSummary summary) where TSummary : DeviceSummary
        {
            summary.Id = device.Id;
            summary.RegistrationAuthorityId = device.RegistrationAuthorityId;
            summary.RegistrationAgentId = device.RegistrationAgentId;
            summary.ServicePlaceId = device.ServicePlaceId;
            summary.Status = device.Status;
            summary.Alias = device.Alias;
            summary.CreationDate = device.CreationDate;
            summary.CertificateImportDate = device.CertificateImportDate;
            summary.Permissions = ToPermissions(device);

            return summary;
        }

        public HolderTypeSummary ToSummary(HolderType holderType)
        {
            return this.fillSummary(holderType, new HolderTypeSummary());
        }

        /// <summary>
        /// Lists each allowed certificate type as a summary; AllowingCertificateTypes must be
        /// loaded with its CertificateType entries.
        /// </summary>
        public HolderTypeModel ToModel(HolderType holderType)
        {
            return this.fillSummary(holderType, new HolderTypeModel()
            {
                CertificateTypes = holderType.AllowingCertificateTypes.Select(ct => this.ToSummary(ct.CertificateType)).ToList(),
                ConfirmationRequired = holderType.ConfirmationRequired,
                RequiredDocumentTypes = holderType.RequiredDocumentTypes,
                OptionalDocumentTypes = holderType.OptionalDocumentTypes,
            });
        }

        private T fillSummary<T>(HolderType holderType, T summary) where T : HolderTypeSummary
        {
            summary.Id = holderType.Id;
            summary.CertificationAuthorityId = holderType.CertificationAuthorityId;
            summary.Name = holderType.Name;
            summary.Code = holderType.Code;
            summary.CreationDate = holderType.CreationDate;
            summary.IsDisabled = holderType.IsDisabled;

            return summary;
        }

        public CertificateTypeSummary ToSummary(CertificateType type)
        {
            return this.fillSummary(type, new CertificateTypeSummary());
        }

        public CertificateTypeModel ToModel(CertificateType type, bool hasOrders)
        {
            // A null policy list stays null; allowed holder types are ordered by Position before
            // conversion.
            return this.fillSummary(type, new CertificateTypeModel
            {
                Policies = type.Policies?.ConvertAll(p => ToModel(p)),
                AllowedHolderTypes = type.AllowedHolderTypes.OrderBy(t => t.Position).Select(aht => this.ToSummary(aht.HolderType)).ToList(),
                HasOrders = hasOrders,
                CertificationAuthorityName = type.CertificationAuthority.Name,
                DigestAlgorithm = type.DigestAlgorithm,
            });
        }

        public PolicyModel ToModel(Policy policy)
        {
            return new PolicyModel()
            {
                Oid = policy.Oid,
                StatementUrl = policy.StatementUrl,
                UserNotices = policy.UserNotices,
            };
        }

        /// <summary>
        /// Fills common certificate-type fields; of the four format-specific blocks, only the one
        /// matching the runtime type is set and the rest are null. CanFillFromCsr comes from the
        /// service for the type's format.
        /// </summary>
        private TSummary fillSummary<TSummary>(CertificateType type, TSummary summary) where TSummary : CertificateTypeSummary
        {
            summary.Id = type.Id;
            summary.Name = type.Name;
            summary.Format = type.Format;
            summary.Code = type.Code;
            summary.KeyMediaType = type.KeyMediaType;
            summary.CanIssueByAgentBeforeApproval = type.CanIssueByAgentBeforeApproval;
            summary.IsDisabled = type.IsDisabled;
            summary.CreationDate = type.CreationDate;
            summary.ValidationsStepEnabled = type.ValidationsStepEnabled;
            summary.BiometricsStepEnabled = type.BiometricsStepEnabled;
            summary.DocumentsStepEnabled = type.DocumentsStepEnabled;
            summary.NonExportableKey = type.NonExportableKey;
            summary.BrazilParameters = type is BrazilCertificateType brazilParams ? new Api.CertificateTypes.BrazilCertificateTypeParameters
            {
                BrazilType = brazilParams.BrazilType,
                AppendIdentifierToCommonName = brazilParams.AppendIdentifierToCommonName,
                DNOrganization = brazilParams.DNOrganization,
                OrganizationalUnits = brazilParams.OrganizationalUnits,
                AppendLocality = brazilParams.AppendLocality,
                AppendStateNameType = brazilParams.AppendStateNameType,
            } : null;
            summary.ParaguayParameters = type is ParaguayCertificateType paraguayParams ? new Api.CertificateTypes.ParaguayCertificateTypeParameters
            {
                ParaguayType = paraguayParams.ParaguayType
            } : null;
            summary.CaboVerdeParameters = type is CaboVerdeCertificateType caboVerdeParams ? new Api.CertificateTypes.CaboVerdeCertificateTypeParameters
            {
                CaboVerdeType = caboVerdeParams.CaboVerdeType,
                IsFaturaEletronica = caboVerdeParams.IsFaturaEletronica,
                CustomTypeDenominator = caboVerdeParams.CustomTypeDenominator,
            } : null;
            summary.SslParameters = type is SslCertificateType sslParameters ? new Api.CertificateTypes.SslCertificateTypeParameters
            {
                KeyUsages = sslParameters.KeyUsages,
                ExtendedKeyUsages = sslParameters.ExtendedKeyUsages,
                IncludeComplianceStatement = sslParameters.IncludeComplianceStatement,
                QualifiedType = sslParameters.QualifiedType,
                MaxAlternativeDnsNames = sslParameters.MaxAlternativeDnsNames,
                SerialNumberMode = sslParameters.SerialNumberMode,
                EVCountryMode = sslParameters.EVCountryMode,
                RegistrationSchemeIdentifier = sslParameters.RegistrationSchemeIdentifier,
                LegislationCountryCode = sslParameters.LegislationCountryCode,
            } : null;
            summary.KeySize = type.KeySize;
            summary.IssueByCsr = type.IssueByCsr;
            summary.CanFillFromCsr = certificateFormatServiceProvider.GetService(type.Format).CanFillFromCsr;
            summary.CertificationAuthorityId = type.CertificationAuthorityId;
            summary.AllowVideoConference = type.AllowVideoConference;
            summary.AllowVideoIdentification = type.AllowVideoIdentification;
            summary.AllowOnlineIssuance = type.AllowOnlineIssuance;
            // Validity options are ordered by years, then months, then days; options of 1y, 6m and
            // 1y15d come out as 6m, 1y, 1y15d.
            summary.ValidityOptions = type.ValidityOptions.OrderBy(v => v.Years)
                                                          .ThenBy(v => v.Months)
                                                          .ThenBy(v => v.Days)
                                                          .Select(vo => this.ToModel(vo)).ToList();

            return summary;
        }

        public PeriodModel ToModel(Period validity)
        {
            return new PeriodModel
            {
                Years = validity.Years,
                Months = validity.Months,
                Days = validity.Days,
            };
        }

        /// <summary>
        /// Maps a user from the external identity service: its Id becomes Subject and its Username
        /// becomes Identifier.
        /// </summary>
        public override Api.Users.UserModel ConvertModel(UserModel grantIdUserModel)
        {
            return new Api.Users.UserModel
            {
                EmailAddress = grantIdUserModel.Email,
                Name = grantIdUserModel.Name,
                Subject = grantIdUserModel.Id,
                Identifier = grantIdUserModel.Username
            };
        }

        public DigestAlgorithmAndValueModel ToModel(DigestAlgorithmAndValue digestAlgAndValue)
        {
            return new DigestAlgorithmAndValueModel
            {
                Algorithm = digestAlgAndValue.Algorithm.Oid,
                Value = digestAlgAndValue.Value
            };
        }

        public Api.VideoConference.VideoConferenceModel ToModel(VideoConference videoConference)
        {
            var model = new Api.VideoConference.VideoConferenceModel
            {
                Id = videoConference.Id,
                CreationDate = videoConference.CreationDate,
                UserHasAccepted = videoConference.UserHasAccepted,
                UserAcceptanceDate = videoConference.UserAcceptanceDate,
                EndDate = videoConference.EndDate,
                ActionStep = videoConference.ActionStep,
                AgreementAcceptanceDate = videoConference.AgreementAcceptanceDate,
                File = videoConference.HasRecording() ? getVideoConferenceFile(videoConference) : null,
                SubtitlesUrl = videoConference.SubtitlesStorageId != null ? accessTicketProvider.GetDownloadLink($"/api/orders/{videoConference.Order.Number}/video-conference/subtitles") : null,
            };

            return model;
        }

        /// <summary>
        /// Both validity dates are read with .Value, so only orders with an issued certificate can
        /// be converted; the Paraguay identification type is set only for Paraguay orders.
        /// </summary>
        public Api.Orders.CertificateSearchItem ToCertificateSearchItem(Order order)
        {
            var certificteSearchItemModel = new Api.Orders.CertificateSearchItem
            {
                OrderNumber = order.Number,
                Identifier = order.Holder.Identifier,
                Name = order.Holder.Name,
                CertificateDownloadLink = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/certificate"),
                OrganizationName = order.Holder.OrganizationName,
                OrganizationIdentifier = order.Holder.OrganizationIdentifier,
                ValidityStartDate = order.CertificateValidityStartDate.Value,
                ValidityEndDate = order.CertificateValidityEndDate.Value,
                RevocationDate = order.RevocationDate,
                OrderStatus = order.Status,
                IsExpired = order.IsExpired(timeProvider),
                ParaguayIdentificationType = order is ParaguayOrder paraguayOrder ? paraguayOrder.TypedHolder.IdentificationType : null,
                CertificateTypeName = order.Type.Name,
                IsOperative = order.IsOperative(timeProvider),
            };

            return certificteSearchItemModel;
        }

        /// <summary>
        /// Reads the subject fields and public key from a parsed CSR; the key algorithm is given by
        /// name.
        /// </summary>
        public CsrModel ToModel(Csr csr)
        {
            var csrModel = new CsrModel
            {
                CommonName = csr.Subject.CommonName,
                OrganizationUnit = csr.Subject.OrganizationUnit,
                Organization = csr.Subject.Organization,
                CountryCode = csr.Subject.Country,
                SerialNumber = csr.Subject.SerialNumber,
                Locality = csr.Subject.Locality,
                State = csr.Subject.StateName,
                KeySize = csr.SubjectPublicKey.KeySize,
                KeyAlgorithm = csr.SubjectPublicKey.Algorithm.Name,
            };

            return csrModel;
        }

        public CertificateTypeConfigModel ToModel(CertificateTypeConfig certificateTypeConfig)
        {
            return new CertificateTypeConfigModel
            {
                KeySizes = certificateTypeConfig.KeySizesList
            };
        }

        /// <summary>
        /// The shared customer-account fill sets id, name and disabled flag.
        /// </summary>
        public CustomerAccountSummary ToSummary(CustomerAccount customerAccount)
        {
            return this.fillSummary(customerAccount, new CustomerAccountSummary());
        }

        public CustomerAccountModel ToModel(CustomerAccount customerAccount, bool hasOrders)
        {
            return this.fillSummary(customerAccount, new CustomerAccountModel
            {
                HasOrders = hasOrders,
                CertificationAuthorityId = customerAccount.CertificationAuthorityId,
                CreationDate = customerAccount.CreationDate,
                UpdateDate = customerAccount.UpdateDate,
            });
        }

        private TSummary fillSummary<TSummary>(CustomerAccount customerAccount, TSummary summary) where TSummary : CustomerAccountSummary
        {
            summary.Id = customerAccount.Id;
            summary.Name = customerAccount.Name;
            summary.IsDisabled = customerAccount.IsDisabled;

            return summary;
        }

        /// <summary>
        /// Builds one photo entry per counted photo, each linked by its index; a count of 3 gives
        /// links ending in /0, /1 and /2, and a null count gives an empty list. All entries share
        /// the occurrence id as Id and Name.
        /// </summary>
        public Api.Saf.SafOccurrenceSummary ToSummary(SafOccurrence occurrence)
        {
            List<FileModel> photos = new();

            if (occurrence.PhotoCount != null)
            {
                for (int i = 0; i < occurrence.PhotoCount; i++)
                {
                    photos.Add(new()
                    {
                        ContentType = "image/jpeg",
                        Id = occurrence.Id,
                        Location = accessTicketProvider.GetDownloadLink($"/api/saf-occurrences/{occurrence.Id}/face-biometrics/{i}"),
                        Name = occurrence.Id.ToString(),
                    });
                }
            }

            var safOccurrenceSummary = new SafOccurrenceSummary
            {
                Id = occurrence.Id,
                Number = occurrence.Number,
                Top = occurrence.Top,
                Features = occurrence.Features?.ConvertAll(ToModel),
                Photos = photos,
                Date = occurrence.Date
            };

            
            return safOccurrenceSummary;
        }
        
        /// <summary>
        /// Unwraps the occurrence feature and converts its feature value, so ConvertAll over
        /// occurrence features yields feature value models.
        /// </summary>
        public Api.Saf.SafFeatureValueModel ToModel(SafOccurrenceFeature occurrenceFeature)
        {
            return this.ToModel(occurrenceFeature.Feature);
        }

        /// <summary>
        /// The transition's Order must be loaded for its number and sale number; agents are
        /// converted only when present.
        /// </summary>
        public OrderStatusTransitionModel ToModel(OrderStatusTransition transition)
        {
            return new OrderStatusTransitionModel
            {
                OrderId = transition.OrderId,
                OrderNumber = transition.Order.Number,
                OrderSaleNumber = transition.Order.SaleNumber,
                PreviousStatus = transition.PreviousStatus,
                Status = transition.Status,
                Date = transition.Date,
                ConfirmationAgent = transition.ConfirmationAgent != null ? ToUserDisplayModel(transition.ConfirmationAgent) : null,
                ValidationAgent = transition.ValidationAgent != null ? ToUserDisplayModel(transition.ValidationAgent) : null,
                Description = transition.Description,
                PendencyReason = transition.PendencyReason,
                DeclineReason = transition.DeclineReason,
                RevocationReason = transition.RevocationReason,
                ReasonDesc = transition.ReasonDesc,
            };
        }

        public WebhookSettingsModel ToModel(WebhookSettings webhookSettings)
        {
            // A null settings object yields an empty model rather than null, so callers can always
            // return a body.
            if (webhookSettings != null)
            {
                return new WebhookSettingsModel
                {
                    AuthType = webhookSettings.AuthType,
                    Url = webhookSettings.Url,
                    Enabled = webhookSettings.Enabled
                };
            }

            return new WebhookSettingsModel();
        }

        public VideoConferenceConfigModel ToModel(JitsiConfig jitsiConfig)
        {
            return new VideoConferenceConfigModel
            {
                Enabled = jitsiConfig.IsConfigured(),
                ExternalApiUrl = new Uri(new Uri($"https://{jitsiConfig.Domain}"), "external_api.js").ToString(),
            };
        }

        public VideoIdentificationConfigModel ToModel(VideoIdentificationConfig videoIdentificationConfig)
        {
            return new VideoIdentificationConfigModel
            {
                Enabled = videoIdentificationConfig.Enabled
            };
        }

        public GeolocationConfigModel ToModel(GeolocationConfig geolocationConfig)
        {
            var model = new GeolocationConfigModel
            {
                Disabled = geolocationConfig.Disabled,
                EnableLowAccuracyRetry = geolocationConfig.EnableLowAccuracyRetry,
                MaximumAgeMs = geolocationConfig.MaximumAge.TotalMilliseconds,
                TimeoutMs = geolocationConfig.Timeout.TotalMilliseconds,
            };

            return model;
        }

        public SafEntitySummary ToSummary( SafEntity safEntity)
        {
            return new SafEntitySummary
            {
                Id = safEntity.Id,
                Type = safEntity.Type,
                Code = safEntity.Code,
                Name = safEntity.Name
            };
        }

        public SafFeatureTypeModel ToModel(SafFeatureType safFeatureType)
        {
            return new SafFeatureTypeModel
            {
                Id = safFeatureType.Id,
                Code = safFeatureType.Code,
                Name = safFeatureType.Name,
                Values = safFeatureType.Values.ConvertAll(ToModel)
            };
        }

        public SafFeatureValueModel ToModel(SafFeatureValue safFeatureValue)
        {
            return new SafFeatureValueModel
            {
                Id = safFeatureValue.Id,
                Code = safFeatureValue.Code,
                Name = safFeatureValue.Name,
                TypeId = safFeatureValue.Type.Id,
                TypeName = safFeatureValue.Type.Name,
            };
        }

        /// <summary>
        /// Sets local occurrence fields, then, when a response is given, maps its nested parts.
        /// Codes are resolved through the SAF cache; a code the cache cannot resolve is logged as a
        /// warning and left out, so one unknown code never fails the whole conversion.
        /// </summary>
        public SafOccurrenceModel ToModel(SafOccurrence occurrence, TRespostaSincronizaOcorrencia response)
        {
            SafOccurrenceModel safOccurrenceModel = new()
            {
                Id = occurrence.Id,
                Top = occurrence.Top,
                Number = occurrence.Number,
                PendingSync = occurrence.PendingSync,
                PendingProcess = occurrence.PendingProcess,
            };

            // Without a response only the local id, number and pending flags are returned.
            if (response == null)
            {
                return safOccurrenceModel;
            }

            string occurrenceTypeString = null;

            // The two known occurrence types get fixed labels; any other type falls back to the
            // enum name.
            if (response.ocorrencia?.tipo != null)
            {
                if (response.ocorrencia.tipo == TTipoOcorrencia.IndicioDeFraude)
                {
                    occurrenceTypeString = "Indício de fraude";
                }
                else if (response.ocorrencia.tipo == TTipoOcorrencia.Fraude)
                {
                    occurrenceTypeString = "Fraude";
                }
                else
                {
                    occurrenceTypeString = response.ocorrencia?.tipo.ToString();
                }
            }

            safOccurrenceModel.Type = occurrenceTypeString;
            safOccurrenceModel.CertificateNumber = response.ocorrencia?.numeroCertificado;
            safOccurrenceModel.City = response.ocorrencia?.municipio;
            safOccurrenceModel.State = response.ocorrencia?.uf.ToString();
            safOccurrenceModel.Description = response.ocorrencia?.descricao;
            safOccurrenceModel.Date = response.ocorrencia?.dataDaOcorrencia;
            safOccurrenceModel.InformantName = response.ocorrencia?.nomeInformante;
            safOccurrenceModel.InformantCpf = response.ocorrencia?.cpfInformante;
            safOccurrenceModel.CertificateType = response.ocorrencia?.tipoDeCertificado.ToString();
            safOccurrenceModel.Validation = response.ocorrencia?.validacao;

            // The AR code is resolved through the cache; when no entity is found the AR stays null
            // and a warning names the code and occurrence.
            if (response.ocorrencia?.ar != null)
            {
                SafEntity entity = safCache.GetEntity(SafEntityTypes.AR, response.ocorrencia.ar.Value);

                if (entity != null)
                {
                    safOccurrenceModel.AR = ToSummary(entity);
                }
                else
                {
                    logger.LogWarning("Unable to find AR ({AR}) from SAF occurrence ({Id})", response.ocorrencia.ar, occurrence.Id);
                }
            }

            // The AC code is looked up the same way; a miss leaves AC null and logs a warning.
            if (response.ocorrencia?.ac != null)
            {
                SafEntity entity = safCache.GetEntity(SafEntityTypes.AR, response.ocorrencia.ac.Value);

                if (entity != null)
                {
                    safOccurrenceModel.AC = ToSummary(entity);
                }
                else
                {
                    logger.LogWarning("Unable to find AC ({AC}) from SAF occurrence ({Id})", response.ocorrencia.ac, occurrence.Id);
                }
            }

            // The person block and its company are copied only when present; the state becomes the
            // enum name as text.
            if (response.ocorrencia?.pessoa != null)
            {
                safOccurrenceModel.Person = new()
                {
                    Cpf = response.ocorrencia.pessoa.cpf,
                    Name = response.ocorrencia.pessoa.nome,
                    Phone = response.ocorrencia.pessoa.telefone,
                    Email = response.ocorrencia.pessoa.email,
                    BirthDate = response.ocorrencia.pessoa.dataDeNascimento,
                };

                if (response.ocorrencia.pessoa.empresa != null)
                {
                    safOccurrenceModel.Person.Company = new()
                    {
                        Cnpj = response.ocorrencia.pessoa.empresa.cnpj,
                        Abbreviation = response.ocorrencia.pessoa.empresa.sigla,
                        Address = response.ocorrencia.pessoa.empresa.endereco,
                        Complement = response.ocorrencia.pessoa.empresa.completo,
                        ZipCode = response.ocorrencia.pessoa.empresa.cep,
                        Name = response.ocorrencia.pessoa.empresa.nome,
                        Landline = response.ocorrencia.pessoa.empresa.telefoneFixo,
                        Phone = response.ocorrencia.pessoa.empresa.telefoneCelular,
                        Cnae = response.ocorrencia.pessoa.empresa.cnae,
                        City = response.ocorrencia.pessoa.empresa.municipio,
                        State = response.ocorrencia.pessoa.empresa.uf.ToString(),
                    };
                }

                // Features start as an empty list once the response has them, so unresolved
                // options shrink the list instead of leaving it null.
                if (response.ocorrencia.pessoa.caracteristicas != null)
                {
                    safOccurrenceModel.Person.Features = new();

                    foreach (TCaracteristica f in response.ocorrencia.pessoa.caracteristicas)
                    {
                        SafFeatureValue featureValue = safCache.GetFeatureValue(f.opcao);

                        if (featureValue != null)
                        {
                            safOccurrenceModel.Person.Features.Add(ToModel(featureValue));
                        }
                        else
                        {
                            logger.LogWarning("Unable to find feature ({Feature}) from SAF occurrence ({Id})", f.opcao, occurrence.Id);
                        }
                    }
                }
            }

            // The loop keeps the array index i in each link even when earlier attachments are
            // skipped, so /attachments/{i} always points to the attachment's position in the
            // response.
            if (response.ocorrencia?.anexos != null)
            {
                safOccurrenceModel.Attachments = new();

                for (int i = 0; i < response.ocorrencia.anexos.Length; i++)
                {
                    TAnexo attachment = response.ocorrencia.anexos[i];

                    SafEntity entity = safCache.GetEntity(SafEntityTypes.DocumentType, attachment.tipo);

                    if (entity != null)
                    {
                        safOccurrenceModel.Attachments.Add(new()
                        {
                            Type = ToSummary(entity),
                            Description = attachment.descricao,
                            Name = attachment.nome,
                            File = new()
                            {
                                Id = occurrence.Id,
                                Name = attachment.nome,
                                ContentType = attachment.GetContentType(),
                                Location = accessTicketProvider.GetDownloadLink($"/api/saf-occurrences/{occurrence.Id}/attachments/{i}"),
                            },
                        });
                    }
                    else
                    {
                        logger.LogWarning("Unable to find attachment ({Attachment}) from SAF occurrence ({Id})", attachment.tipo, occurrence.Id);
                    }
                }
            }

            if (response.ocorrencia?.documentos != null)
            {
                safOccurrenceModel.Documents = [];

                foreach (TDocumento document in response.ocorrencia.documentos)
                {
                    SafEntity entity = safCache.GetEntity(SafEntityTypes.DocumentType, document.tipo);

                    // The issuing authority is optional; a missing or unresolved authority gives
                    // null without dropping the document.
                    var issuingAuthorityEntity = document.orgaoEmissor != null
                        ? safCache.GetEntity(SafEntityTypes.IssuingAuthority, document.orgaoEmissor.Value)
                        : null;

                    // A document is kept only when its type resolves; the issuing authority alone
                    // does not decide that.
                    if (entity != null)
                    {
                        safOccurrenceModel.Documents.Add(new()
                        {
                            Type = ToSummary(entity),
                            IssuingAuthority = issuingAuthorityEntity != null ? ToSummary(issuingAuthorityEntity) : null,
                            Book = document.livro,
                            Page = document.folha,
                            FirstNumber = document.primeiroNumero,
                            SecondNumber = document.segundoNumero,
                            OtherNumber = document.outroNumero,
                            OtherDescription = document.outroDescricao,
                            State = document.uf.ToString(),
                            Country = document.pais,
                            IssueDate = document.emissao,
                            ExpirationDate = document.validade,
                            CopyNumber = document.numeroVia,
                            FirstLicenseDate = document.primeiraHabilitacao,
                        });
                    }
                    else
                    {
                        logger.LogWarning("Unable to find document ({Document}) from SAF occurrence ({Id})", document.tipo, occurrence.Id);
                    }
                }
            }

            if (response.ocorrencia?.codinome != null)
            {
                SafEntity entity = safCache.GetEntity(SafEntityTypes.Codename, response.ocorrencia.codinome.codinome);

                if (entity != null)
                {
                    safOccurrenceModel.Codename = ToSummary(entity);
                }
                else
                {
                    logger.LogWarning("Unable to find codename ({Codename}) from SAF occurrence ({Id})", response.ocorrencia.codinome.codinome, occurrence.Id);
                }
            }

            if (response.ocorrencia?.diligencias != null)
            {
                // All diligence codes are resolved in one cache call, then matched back by Code;
                // duplicate codes resolve to the first matching entity.
                var diligenceEntities = safCache.GetEntities(SafEntityTypes.Diligence, response.ocorrencia.diligencias.Select(d => d.diligencia));
                safOccurrenceModel.Diligences = [];

                foreach (TDiligenciaDaOcorrencia diligencie in response.ocorrencia.diligencias)
                {
                    SafEntity entity = diligenceEntities.FirstOrDefault(_d => _d.Code == diligencie.diligencia);

                    if (entity != null)
                    {
                        safOccurrenceModel.Diligences.Add(new()
                        {
                            Result = diligencie.resultado,
                            Id = entity.Id,
                            Type = entity.Type,
                            Name = entity.Name,
                            Code = diligencie.diligencia,
                        });
                    }
                    else
                    {
                        logger.LogWarning("Unable to find diligencie ({Diligencie}) from SAF occurrence ({Id})", diligencie.diligencia, occurrence.Id);
                    }
                }
            }

            return safOccurrenceModel;
        }
        
        /// <summary>
        /// An error response is offered only when delivery has not succeeded and one was stored, so
        /// a later success hides earlier errors.
        /// </summary>
        public WebhookNotificationSummary ToSummary(WebhookNotification webhookNotification)
        {
            WebhookNotificationSummary summary = new WebhookNotificationSummary
            {
                ApplicationId = webhookNotification.ApplicationId,
                Id = webhookNotification.Id,
                Type = webhookNotification.Type,
                Attempts = webhookNotification.Attempts,
                DateEmitted = webhookNotification.DateEmitted,
                DateLastAttempt = webhookNotification.DateLastAttempt,
                EntityId = webhookNotification.EntityId,
                EntityType = webhookNotification.EntityType,
                ErrorResponseAvailable = !webhookNotification.Notified && webhookNotification.HasLastErrorResponse,
                LastResponseStatusCode = webhookNotification.LastResponseStatusCode,
                LastResponseTime = webhookNotification.LastResponseTimeMilliseconds,
                Notified = webhookNotification.Notified,
            };

            return summary;
        }
        
        public PkiBrazilDailyReportModel ToModel(PkiBrazilDailyReport report)
        {
            var model = new PkiBrazilDailyReportModel
            {
                Id = report.Id,
                Date = report.Date,
                DateGenerated = report.DateGenerated,
                Pending = report.Pending,
                DownloadUrl = report.BlobId != null ? accessTicketProvider.GetDownloadLink($"/api/pki-brazil-daily-reports/{report.Id}/file") : null,
                CertificationAuthorityId = report.CertificationAuthorityId,
            };

            return model;
        }

        /// <summary>
        /// RegistrationAgent must be loaded, as its status is read directly; audit values are
        /// computed now.
        /// </summary>
        public Api.Devices.CurrentDeviceModel ToCurrentDevice(Device device)
        {
            return new()
            {
                Id = device.Id,
                Alias = device.Alias,
                Status = device.Status,
                RegistrationAuthorityId = device.RegistrationAuthorityId,
                AuditDate = device.AuditDate,
                AuditDueDate = device.GetAuditDueDate(),
                AuditStatus = device.GetAuditStatus(timeProvider, auditConfig.Value),
                RegistrationAgentStatus = device.RegistrationAgent.Status,
            };
        }
        
        public Api.Configuration.AuditConfigModel ToModel(Melsano.Audit.Client.AuditOptions options, AuditConfig config)
        {
            return new()
            {
                DeviceAuditEnabled = options.IsEnabled(),
                ScanAppUrl = config.ScanAppUrl
            };
        }

        public OtpConfigModel ToModel(OtpPurposes purpose, OtpConfig config)
        {
            return new()
            {
                Purpose = purpose,
                Length = config.Length,
                DeliveryMethods = config.DeliveryMethodsList
            };
        }

        public Api.DocumentValidation.DocumentValidationModel ToModel(Site.Entities.DocumentValidation documentValidation)
        {
            return new()
            {
                Id = documentValidation.Id,
                Type = documentValidation.Type,
                Status = documentValidation.Status,
                CompletedDate = documentValidation.CompletedDate,
                Details = documentValidation.Details,
                Report = documentValidation.CanGenerateReport() ? getDocumentValidationReportFileModel(documentValidation) : null,
                RequiresManualApproval = documentValidation.RequiresManualApproval
            };
        }

        
        /// <summary>
        /// Writes one agent CSV row with yes/no flags as "Sim" and "Não"; User,
        /// RegistrationAuthority with its CertificationAuthority, and ServicePlace must be loaded.
        /// </summary>
        public RegistrationAgentCsvModel ToCsvModel(RegistrationAgent registrationAgent, TimeZoneInfo timeZone = null)
        {
            return new RegistrationAgentCsvModel
            {
                Name = registrationAgent.User.Name,
                Identifier = $"{registrationAgent.User.Identifier} {registrationAgent.IdentificationExpediter}",
                BirthDate = registrationAgent.User.BirthDate,
                Phone = registrationAgent.Phone,
                EmailAddress = registrationAgent.EmailAddress,
                CertificationAuthority = registrationAgent.RegistrationAuthority.CertificationAuthority.Name,
                RegistrationAuthority = registrationAgent.RegistrationAuthority.Name,
                ServicePlace = registrationAgent.ServicePlace.Name,
                Status = registrationAgent.Status,
                ValidationAgent = (registrationAgent.RoleFlags & 0x04) > 0 ? "Sim" : "Não",
                ConfirmationAlwaysRequired = registrationAgent.ConfirmationAlwaysRequired ? "Sim" : "Não",
                ConfirmationAgent = (registrationAgent.RoleFlags & 0x08) > 0 ? "Sim" : "Não",
                AllowConfirmationInWholeCertificationAuthority = registrationAgent.AllowCertificationAuthorityConfirmation ? "Sim" : "Não",
                FraudPrevention = registrationAgent.FraudPrevention ? "Sim" : "Não",
                DocumentNumber = registrationAgent.Identification,
                DocumentExpediter = registrationAgent.IdentificationExpediter,
                DocumentFederativeUnit = registrationAgent.IdentificationFederativeUnit,
                MotherName = registrationAgent.MotherName,
                SocialName = registrationAgent.SocialName,
                Country = registrationAgent.Country,
                ZipCode = registrationAgent.ZipCode,
                State = registrationAgent.StateCode,
                City = registrationAgent.City,
                Address = registrationAgent.Street,
                Number = registrationAgent.AddressNumber,
                District = registrationAgent.District,
                AddressComplement = registrationAgent.AddressComplement,
                EnrollmentId = !String.IsNullOrEmpty(registrationAgent.EnrollmentId) ? "Sim" : "Não",
                EnrollmentApproved = registrationAgent.EnrollmentApproved ? "Sim" : "Não",
                CertificateBlobId = registrationAgent.CertificateBlobId != null ? "Sim" : "Não",
                CertificateApproved = registrationAgent.CertificateApproved ? "Sim" : "Não",
                VoterTitleType = registrationAgent.VoterTitleType,
                VoterTitleNumber = registrationAgent.VoterTitleNumber,
                VoterTitleCity = registrationAgent.VoterTitleCity,
                VoterTitleState = registrationAgent.VoterTitleState,
                VoterTitleZone = registrationAgent.VoterTitleZone,
                VoterTitleSection = registrationAgent.VoterTitleSection,
                SchoolType = registrationAgent.EducationLevel,
                SchoolName = registrationAgent.EducationalInstitution,
                SchoolYear = registrationAgent.EducationConclusionYear,
                WorkCardNumber = registrationAgent.WorkCardNumber,
                WorkCardSeries = registrationAgent.WorkCardSeries,
                GraphoscopyEntityName = registrationAgent.GraphoscopyEntityName,
                GraphoscopyConclusionDate = registrationAgent.GraphoscopyConclusionDate,
                TrainingEntityName = registrationAgent.TrainingEntityName,
                TrainingConclusionDate = registrationAgent.TrainingConclusionDate,
                TrainingType = registrationAgent.TrainingType,
                CreationDate = registrationAgent.CreationDate.ToTimeZone(timeZone),
                ApprovalDate = registrationAgent.ReportTransactions.Where(t => t.Type == RegistrationAgentReportEventTypes.Created).OrderBy(t => t.Date).Select(t => t.Date).FirstOrDefault()?.ToTimeZone(timeZone),

                DisableDate = registrationAgent.ReportTransactions
                    .Where(t => t.Type == RegistrationAgentReportEventTypes.Disabled)
                    .OrderByDescending(t => t.Date)
                    .Select(t => t.Date)
                    .FirstOrDefault()?.ToTimeZone(timeZone),
            };
        }

        public DeviceCsvModel ToCsvModel(Device device, TimeZoneInfo timeZone = null)
        {
            return new DeviceCsvModel
            {
                Alias = device.Alias,
                Status = device.Status,
                AgentName = device.RegistrationAgent.User.Name,
                AgentIdentifier = device.RegistrationAgent.User.Identifier,
                CertificationAuthority = device.RegistrationAuthority.CertificationAuthority.Name,
                RegistrationAuthority = device.RegistrationAuthority.Name,
                ServicePlace = device.ServicePlace?.Name,
                IpAddress = device.IpAddress,
                UserAgent = device.UserAgent,
                Latitude = device.Latitude,
                Longitude = device.Longitude,
                Accuracy = device.Accuracy,
                CertificateThumbprint = device.CertificateThumbprint,
                CreationDate = device.CreationDate.ToTimeZone(timeZone),
                UpdateDate = device.UpdateDate.ToTimeZone(timeZone),
                CertificateImportDate = device.CertificateImportDate?.ToTimeZone(timeZone),
                AuditDate = device.AuditDate?.ToTimeZone(timeZone),
                AuditDueDate = device.GetAuditDueDate()?.ToTimeZone(timeZone),
                AuditStatus = device.GetAuditStatus(timeProvider, auditConfig.Value),
            };
        }
        
        /// <summary>
        /// Builds one CAR CSV row, mapping roles, status and education level to code strings.
        /// ServicePlace, RegistrationAuthority and User must be loaded.
        /// </summary>
        public CarCsvModel ToCarCsvModel(RegistrationAgent registrationAgent, TimeZoneInfo timeZone = null)
        {
            var validationRole = registrationAgent.Roles.Any(r => r is Api.Roles.ValidationAgent);
            var confirmationRole = registrationAgent.Roles.Any(r => r is Api.Roles.ConfirmationAgent);
            var emissionProfile = "0";

            // Both roles give "3", confirmation alone "2", validation alone "1", and neither keeps
            // "0".
            if (validationRole && confirmationRole)
            {
                emissionProfile = "3";
            }
            else if (confirmationRole)
            {
                emissionProfile = "2";
            }
            else if (validationRole)
            {
                emissionProfile = "1";
            }

            // Mais informações na documentação da ICP-Brasil: DOC-ICP-05.03
            string status;

            // Approved, Suspended and Disabled map to "0"; every other status maps to "1".
            switch (registrationAgent.Status)
            {
                case RegistrationAgentStatus.Approved:
                case RegistrationAgentStatus.Suspended:
                case RegistrationAgentStatus.Disabled:
                    status = "0"; break;
                default:
                    status = "1"; break; // Considerando Pendente, Aguardando Aprovação Presencial, Rejeitado e Cancelado como inativos
            }


            /*
                Nível de estudo:
                
                1 - Sem escolaridade  
                2 - Pré-escolar  
                3 - 2.º grau incompleto  
                4 - 2.º grau completo  
                5 - 3.º grau incompleto  
                6 - Fundamental incompleto  
                7 - Sem instrução  
                8 - Fundamental completo  
                9 - 3.º grau completo  
                10 - Superior completo  
                11 - Superior incompleto  
                12 - Médio completo

                Os valores da CAR são diferentes, mais informações: DOC-ICP-05.03
            */

            string carEducationLevel;
            
            // Each site education level maps to a two-digit code string; CollegeComplete, for
            // example, gives "07", and any unlisted value falls back to "01", the same code as
            // Illiterate.
            switch (registrationAgent.EducationLevel)
            {
                case EducationLevels.NoEducation:
                    carEducationLevel = "02";
                    break;
                case EducationLevels.PreSchool:
                    carEducationLevel = "06";
                    break;
                case EducationLevels.HighSchoolIncomplete:
                    carEducationLevel = "08";
                    break;
                case EducationLevels.HighSchoolComplete:
                    carEducationLevel = "10";
                    break;
                case EducationLevels.CollegeIncomplete:
                    carEducationLevel = "12";
                    break;
                case EducationLevels.ElementarySchoolIncomplete:
                    carEducationLevel = "04";
                    break;
                case EducationLevels.Illiterate:
                    carEducationLevel = "01";
                    break;
                case EducationLevels.ElementarySchooComplete:
                    carEducationLevel = "05";
                    break;
                case EducationLevels.CollegeComplete:
                    carEducationLevel = "07";
                    break;
                case EducationLevels.SuperiorComplete:
                    carEducationLevel = "09";
                    break;
                case EducationLevels.SuperiorIncomplete:
                    carEducationLevel = "11";
                    break;
                case EducationLevels.TechnicalComplete:
                    carEducationLevel = "03";
                    break;
                default:
                    carEducationLevel = "01";
                    break;
            }

            return new CarCsvModel
            {
                Identifier = registrationAgent.User.Identifier,
                Identification = $"{registrationAgent.Identification} {registrationAgent.IdentificationExpediter}-{registrationAgent.IdentificationFederativeUnit}",
                Name = registrationAgent.User.Name,
                SocialName = registrationAgent.SocialName,
                MotherName = registrationAgent.MotherName,
                BirthDate = registrationAgent.User.BirthDate,
                RelationshipType = "1", //1 - Emprega / 2 - Presta serviço
                Address = $"{registrationAgent.Street}, {registrationAgent.AddressNumber}, {registrationAgent.District}",
                MunicipalityOfWork = registrationAgent.ServicePlace.IbgeCode,
                WorkZipCode = registrationAgent.ServicePlace.ZipCode,
                CarEducationLevel = carEducationLevel,
                RegistrationAuthorityIdentifier = registrationAgent.RegistrationAuthority.Cnpj,
                EmissionProfile = emissionProfile,
                UpdateDate = registrationAgent.UpdateDateUtc,
                CertificateIssuerCommonName = registrationAgent.CertificateIssuerCommonName,
                CertificateSerialNumber = registrationAgent.CertificateSerialNumber,
                Status = status,
            };
        }

        /// <summary>
        /// Holder identification, birth date and the Cei, Caepf and Nis cells come only from Brazil
        /// orders and are null for others; all dates are converted with ToTimeZone.
        /// </summary>
        public OrdersReportCsvModel ToOrdersReportCsvModel(Order order, TimeZoneInfo timeZone)
        {
            var brazilOrder = order as BrazilOrder;

            return new OrdersReportCsvModel
            {
                OrderNumber = order.Number,
                Id = order.Id,
                CreationDate = order.CreationDate.ToTimeZone(timeZone),
                Name = order.Holder.Name,
                Identifier = order.Holder.Identifier,
                OrganizationName = order.Holder.OrganizationName,
                OrganizationIdentifier = order.Holder.OrganizationIdentifier,
                IdentificationType = brazilOrder?.TypedHolder.IdentificationType,
                IdentificationNumber = brazilOrder?.TypedHolder.Identification,
                IdentificationExpediter = brazilOrder?.TypedHolder.IdentificationExpediter,
                IdentificationState = brazilOrder?.TypedHolder.IdentificationFederativeUnit,
                BirthDate = brazilOrder?.TypedHolder.BirthDateOrNull,
                Phone = order.Holder.Phone,
                EmailAddress = order.Holder.EmailAddress,
                AlternativePhone = order.Holder.AlternativePhone,
                AlternativeEmailAddress = order.Holder.AlternativeEmailAddress,
                CertificateType = order.Type.Name,
                HolderTypeName = order.HolderType?.Name,
                ValidityYears = order.ValidityPeriod.Years,
                ValidityMonths = order.ValidityPeriod.Months,
                ValidityDays = order.ValidityPeriod.Days,
                SerialNumber = order.SerialNumber,
                ValidationAgentName = order.ValidationAgent?.Name,
                ValidationAgentIdentifier = order.ValidationAgent?.Identifier,
                ValidationDate = order.ValidationDate?.ToTimeZone(timeZone),
                ConfirmationAgentName = order.ConfirmationAgent?.Name,
                ConfirmationAgentIdentifier = order.ConfirmationAgent?.Identifier,
                ConfirmationDate = order.ConfirmationDate?.ToTimeZone(timeZone),
                CertificateValidityStartDate = order.CertificateValidityStartDate?.ToTimeZone(timeZone),
                CertificateValidityEndDate = order.CertificateValidityEndDate?.ToTimeZone(timeZone),
                KeyMediaType = order.KeyMediaType,
                IssueType = order.IssueType,
                Status = order.Status,
                CryptoDeviceManufacturer = order.CryptoDeviceManufacturer,
                CryptoDeviceModel = order.CryptoDeviceModel,
                CryptoDeviceProvider = order.CryptoDeviceProvider,
                CryptoDeviceSerialNumber = order.CryptoDeviceSerialNumber,
                RevocationDate = order.RevocationDate?.ToTimeZone(timeZone),
                CertificationAuthorityName = order.RegistrationAuthority.CertificationAuthority.Name,
                RegistrationAuthorityName = order.RegistrationAuthority.Name,
                MaxConfirmationDate = order.MaxConfirmationDate?.ToTimeZone(timeZone),
                HasConfirmation = order.ConfirmationDate.HasValue,
                ConfirmationRequirementReasons = order.ConfirmationRequirementReasons,
                Cei = brazilOrder?.TypedHolder.Cei,
                Caepf = brazilOrder?.TypedHolder.Caepf,
                Nis = brazilOrder?.TypedHolder.Nis,
                VideoconferenceCreationDate = order.ActiveVideoConference?.CreationDate.ToTimeZone(timeZone),
                VideoconferenceRecordingStartDate = order.ActiveVideoConference?.RecordingStartDate?.ToTimeZone(timeZone),
                VideoconferenceRecordingEndDate = order.ActiveVideoConference?.RecordingEndDate?.ToTimeZone(timeZone),
                HasCnh = brazilOrder?.HolderHasCnh ?? false,
                CnhWasUploaded = brazilOrder?.TypedHolder.Files?.Any(f => f.Subtype.HasValue && f.Subtype.Value == Api.HolderFileSubtypes.CNH) ?? false,
            };
        }

        /// <summary>
        /// The raw creation date is wrapped with a zero offset, so it is treated as UTC before
        /// conversion to the requested zone; the status is decoded from its stored code.
        /// </summary>
        public OrderTransactionsReportItem ToOrderTransactionsReportItem(OrderTransactionsReportData data, TimeZoneInfo timeZone)
        {
            return new OrderTransactionsReportItem
            {
                OrderId = data.OrderId,
                OrderNumber = data.Number,
                OrderStatus = data.StatusCode.GetValue<OrderStatus>(),
                CreationDate = new DateTimeOffset(data.CreationDateUtc, TimeSpan.Zero).ToTimeZone(timeZone),
                EmailCount = data.EmailCount,
                SmsCount = data.SmsCount,
                PSBioCount = data.PSBioCount,
                LivenessCompletedCount = data.LivenessCompletedCount,
                DocumentValidationRequestedCount = data.DocumentValidationRequestedCount,
                OrderVideoIdentificationStartedCount = data.OrderVideoIdentificationStartedCount,
                OrderVideoIdentificationCompletedCount = data.OrderVideoIdentificationCompletedCount,
                OrderVideoConferenceFaceAuthenticationCount = data.OrderVideoConferenceFaceAuthenticationCount,
                PreValidationDocumentFaceMatchingCount = data.PreValidationDocumentFaceMatchingCount
            };
        }

        /// <summary>
        /// Same UTC wrapping and status decoding as the transactions report item, with the full set
        /// of per-channel message and check counts for the CSV export.
        /// </summary>
        public OrderTransactionsReportCsvModel ToOrderTransactionsReportCsvModel(OrderTransactionsReportData data, TimeZoneInfo timeZone)
        {
            return new OrderTransactionsReportCsvModel
            {
                OrderNumber = data.Number,
                OrderStatus = data.StatusCode.GetValue<OrderStatus>(),
                CreationDate = new DateTimeOffset(data.CreationDateUtc, TimeSpan.Zero).ToTimeZone(timeZone),
                EmailCount = data.EmailCount,
                SmsCount = data.SmsCount,
                CertificateIssueInstructionsEmailCount = data.CertificateIssueInstructionsEmailCount,
                CertificateIssueInstructionsSmsCount = data.CertificateIssueInstructionsSmsCount,
                OrderHolderIssuesCertificateEmailCount = data.OrderHolderIssuesCertificateEmailCount,
                OrderRevokeCertificateEmailCount = data.OrderRevokeCertificateEmailCount,
                AgentCertificateIssueInstructionsEmailCount = data.AgentCertificateIssueInstructionsEmailCount,
                AgentCertificateIssueInstructionsSmsCount = data.AgentCertificateIssueInstructionsSmsCount,
                OnlineIssuanceInstructionsEmailCount = data.OnlineIssuanceInstructionsEmailCount,
                OnlineIssuanceInstructionsSmsCount = data.OnlineIssuanceInstructionsSmsCount,
                EarlyIssueKey2EmailCount = data.EarlyIssueKey2EmailCount,
                EarlyIssueKey2SmsCount = data.EarlyIssueKey2SmsCount,
                OrderApprovedEmailCount = data.OrderApprovedEmailCount,
                OrderPendencyEmailCount = data.OrderPendencyEmailCount,
                OrderVideoConferenceInviteEmailCount = data.OrderVideoConferenceInviteEmailCount,
                OrderVideoIdentificationEmailCount = data.OrderVideoIdentificationEmailCount,
                OrderOtpSmsCount = data.OrderOtpSmsCount,
                OrderOtpEmailCount = data.OrderOtpEmailCount,
                OrderCertificateRenewalAlertEmailCount = data.OrderCertificateRenewalAlertEmailCount,
                PSBioCount = data.PSBioCount,
                NorletraPSBioEnrollCount = data.NorletraPSBioEnrollCount,
                NorletraPSBioVerifyCount = data.NorletraPSBioVerifyCount,
                NorletraPSBioCpfExistsWithSourceCount = data.NorletraPSBioCpfExistsWithSourceCount,
                LivenessCompletedCount = data.LivenessCompletedCount,
                FaceTecLivenessStartedCount = data.FaceTecLivenessStartedCount,
                FaceTecLivenessCompletedCount = data.FaceTecLivenessCompletedCount,
                FaceTecLivenessAttemptsCount = data.FaceTecLivenessAttemptsCount,
                FortFaceLivenessStartedCount = data.FortFaceLivenessStartedCount,
                FortFaceLivenessCompletedCount = data.FortFaceLivenessCompletedCount,
                FortFaceLivenessAttemptsCount = data.FortFaceLivenessAttemptsCount,
                DocumentValidationRequestedCount = data.DocumentValidationRequestedCount,
                AcertpixDocumentoscopiaScoreCount = data.AcertpixDocumentoscopiaScoreCount,
                AcertpixDocumentoscopiaLiteCount = data.AcertpixDocumentoscopiaLiteCount,
                AcertpixDocumentoscopiaProCount = data.AcertpixDocumentoscopiaProCount,
                AcertpixFacematchCount = data.AcertpixFacematchCount,
                DatavalidBasicCount = data.DatavalidBasicCount,
                DatavalidFacialCount = data.DatavalidFacialCount,
                DatavalidQRCodeCount = data.DatavalidQRCodeCount,
                SerproCnpjEnterpriseQueriedCount = data.SerproCnpjEnterpriseQueriedCount,
                OrderVideoIdentificationStartedCount = data.OrderVideoIdentificationStartedCount,
                OrderVideoIdentificationCompletedCount = data.OrderVideoIdentificationCompletedCount,
                OrderVideoConferenceFaceAuthenticationCount = data.OrderVideoConferenceFaceAuthenticationCount,
                PreValidationDocumentFaceMatchingCount = data.PreValidationDocumentFaceMatchingCount
            };
        }

        public TelreToWidgetConfigModel ToModel(TelreToWidgetConfig config)
        {
            return new TelreToWidgetConfigModel
            {
                TimeoutInSeconds = config.TimeoutInSeconds,
                LogLevel = config.LogLevel
            };
        }

        public PublicContactConfigModel ToModel(PublicContactConfig publicContactConfig)
        {
            return new PublicContactConfigModel()
            {
                Email = publicContactConfig.Email,
                Phone = publicContactConfig.Phone,
                WhatsappPhone = publicContactConfig.WhatsappPhone
            };
        }

        public AlertConfigModel ToModel(AlertConfig alertConfig)
        {
            return new AlertConfigModel()
            {
                Enabled = alertConfig.Enabled,
            };
        }

        /// <summary>
        /// Callers must check NorletraPSBioDataBlobId first, because Value throws when it is null.
        /// </summary>
        public FileModel GetNorletraPSBioReportFileModel(BrazilOrder order)
        {
            // The file name gets a ".pdf" suffix and the link points to the order's ps-bio report
            // endpoint.
            return new()
            {
                Id = order.NorletraPSBioDataBlobId.Value,
                Name = $"{fileNames.Value.PSBioReport}.pdf",
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/ps-bio/report"),
            };
        }

        /// <summary>
        /// Callers must check NorletraPSBioCpfExistsDataBlobId first, because Value throws when it is
        /// null.
        /// </summary>
        public FileModel GetNorletraPSbioCpfExistsReportFileModel(BrazilOrder order)
        {
            // Mirrors the report file above for the CPF-exists report, with its own blob id, name
            // and endpoint.
            return new()
            {
                Id = order.NorletraPSBioCpfExistsDataBlobId.Value,
                Name = $"{fileNames.Value.PSBioCpfExistsReport}.pdf",
                ContentType = "application/pdf",
                Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/ps-bio/cpf-exists-report"),
            };
        }

        public Api.RootConfiguration.RootConfigurationModel ToModel(RootConfiguration config)
        {
            return new()
            {
                PresentialLivenessType = config.PresentialLivenessType,
                VideoconferenceLivenessType = config.VideoconferenceLivenessType,
                PreValidationLivenessType = config.PreValidationLivenessType,
            };
        }

        /// <summary>
        /// The import's Agent must be loaded for its name; the CSV download link is always built,
        /// whatever the import status.
        /// </summary>
        public Api.Pep.PepImportSummary ToSummary(PepImport pi)
        {
            return new()
            {
                Id = pi.Id,
                FileId = pi.FileId,
                AgentId = pi.AgentId,
                AgentName = pi.Agent.Name,
                Date = pi.Date,
                Status = pi.Status,
                CompletedDate = pi.CompletedDate,
                Failure = pi.Failure,
                FailedRows = pi.FailedRowsList,
                FailedRowsCount = pi.FailedRowsCount,
                DownloadUrl = accessTicketProvider.GetDownloadLink($"/api/peps/imports/{pi.Id}/csv"),
            };
        }
    }
}
