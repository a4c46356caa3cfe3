/*
 * Converts site entities (documents, document users, flow actions, observers, attachments, files,
 * folders, subscriptions and audit events) into the API and webhook models the site returns or
 * sends. The class extends the generic engine converter and hands the child role mapper provider
 * to the base constructor. The plain document conversion builds the core DocumentModel; the
 * overload that takes a DocumentUser and claims starts from that result and adds permissions,
 * pending ids, files, attachments and tags. Every document webhook payload wraps the same
 * DocumentInformationModel core. Event conversion reads a pipe-separated details string for the IP
 * address and a blob marker, and for limited-ticket events it recovers the third-party signer's
 * name from that text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.QRCode;
using Melsano.Signer.Api.Refusal;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Agents;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.ChildIntegration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services;

public partial class ModelConverter :
    EngineModelConverter<
        Subscription,
        Agent,
        User,
        Application,
        SubscriptionAccess,
        ApplicationKey,
        Api.SubscriptionModel,
        Api.Users.UserModel,
        Api.Authorization.AuthorizationData,
        Api.Authorization.RootAuthorizationData,
        Api.Authorization.SubscriptionAccessModel,
        Api.Authorization.SubscriptionAccessDetailedModel,
        Api.EventTypes,
        Api.EntityTypes,
        Api.Roles,
        Api.RootRoles>
{
    /// <summary>
    /// Supplies the social name of creators and agents, and the display name built from a name plus
    /// a social name, for every model below that shows a person.
    /// </summary>
    private readonly SocialNameFormatter socialNameFormatter;
    /// <summary>
    /// Used only by getDateWithoutTimeInDefaultTimezone to turn expiration dates into date-only
    /// strings.
    /// </summary>
    private readonly SignerDateFormatter dateFormatter;
    /// <summary>
    /// Its SiteUrl is the base from which ToModel(Document) builds each document's signature QR
    /// code.
    /// </summary>
    private readonly GeneralConfig generalConfig;
    private readonly RoleAuthorizationService roleAuthorizationService;
    private readonly ITimeService timeService;
    private readonly OidcConfig oidcConfig;
    private readonly IdentifierHandlers.IdentifierHandlerProvider identifierHandlerProvider;
    private readonly IAccessTicketProvider accessTicketProvider;
    private readonly Site.Configuration.VisualRepresentationConfig visualRepresentationConfig;

    /// <summary>
    /// Options are unwrapped once here, so each converter instance keeps the configuration values
    /// it was built with.
    /// </summary>
    public ModelConverter(
        IChildMapperProvider<Api.SubscriptionModel, Api.Authorization.SubscriptionAccessModel, Api.Users.UserModel, Api.Roles, Api.RootRoles> childRoleMapperProvider,
        SocialNameFormatter socialNameFormatter,
        SignerDateFormatter dateFormatter,
        IOptions<GeneralConfig> generalConfig,
        RoleAuthorizationService roleAuthorizationService,
        ITimeService timeService,
        IOptions<OidcConfig> oidcConfig,
        IdentifierHandlers.IdentifierHandlerProvider identifierHandlerProvider,
        IAccessTicketProvider accessTicketProvider,
        IOptions<Site.Configuration.VisualRepresentationConfig> visualRepresentationConfig)
        : base(childRoleMapperProvider)
    {
        this.socialNameFormatter = socialNameFormatter;
        this.dateFormatter = dateFormatter;
        this.generalConfig = generalConfig.Value;
        this.roleAuthorizationService = roleAuthorizationService;
        this.timeService = timeService;
        this.oidcConfig = oidcConfig.Value;
        this.identifierHandlerProvider = identifierHandlerProvider;
        this.accessTicketProvider = accessTicketProvider;
        this.visualRepresentationConfig = visualRepresentationConfig.Value;
    }

    /// <summary>
    /// Only identifiers not deleted are shown.
    /// </summary>
    private static List<UserIdentifierModel>? toActiveIdentifierModels(List<Identifier>? identifiers)
        => identifiers?.Where(i => !i.IsDeleted).Select(i => new UserIdentifierModel { Id = i.Id, Type = i.Type, Value = i.Value }).ToList();

    /// <summary>
    /// Requires doc.SignedDocument, Subscription, CreatedBy, FlowActions and Observers to be
    /// loaded, because they are dereferenced with no null checks; Folder is needed only when
    /// FolderId is set. userId matters only for IsOwner. For example, a subscription with OwnerId
    /// equal to userId gives IsOwner true and Organization null, while a subscription with no owner
    /// gives an organization model and IsOwner false, whatever userId is.
    /// </summary>
    public DocumentModel ToModel(Document doc, Guid? userId = null)
    {
        // HasSignature is true as soon as the signed document has a CMS storage id. Flow actions
        // are converted with no ticket authentication type. The QR code comes from SiteUrl through
        // new Uri, which throws if SiteUrl is not an absolute URI.
        var d = new DocumentModel
        {
            Id = doc.Id,
            Key = doc.Key,
            Name = doc.Name,
            Type = doc.Type,
            Description = doc.Description,
            Filename = doc.Filename,
            FileSize = doc.FileSize,
            MimeType = doc.MimeType,
            HasSignature = doc.SignedDocument.CMSStorageId != null,
            HasDetectedPreExistingSignatures = doc.HasDetectedPreExistingSignatures,
            ChecksumMd5 = doc.ChecksumMd5,
            IsDeleted = doc.IsDeleted,
            Status = doc.Status,
            IsConcluded = doc.IsConcluded,
            Folder = doc.FolderId != null ? ToModel(doc.Folder) : null,
            Organization = doc.Subscription.OwnerId == null ? ToOrganizationModel(doc.Subscription) : null,
            IsOwner = doc.Subscription.OwnerId != null && doc.Subscription.OwnerId == userId,

            CreationDate = doc.CreationDate,
            UpdateDate = doc.UpdateDate,
            ExpirationDate = doc.ExpirationDate,
            ExpirationDateWithoutTime = this.getDateWithoutTimeInDefaultTimezone(doc.ExpirationDate),
            FlowActions = doc.FlowActions.ConvertAll(fa => ToModel(fa, ticketAuthenticationType: null)),
            Observers = doc.Observers.ConvertAll(o => ToObserverModel(o)),
            CreatedBy = new CreatorModel
            {
                Id = doc.CreatedById,
                Name = doc.CreatedBy.Name,
                SocialName = this.socialNameFormatter.GetSocialName(doc.CreatedBy)
            },
            HasExternalFlow = doc.HasExternalFlow,
            AllowOperators = doc.AllowOperators,
            NotaryType = doc.NotaryType,
            NumberOfExtraPagesToNotarize = doc.NumberOfExtraPagesToNotarize,
            QRCode = SignerQRCode.CreateSignatureQRCode(new Uri(this.generalConfig.SiteUrl), doc.Id),
            IsScanned = doc.IsScanned,
            IsEnvelope = doc.IsEnvelope,
            ForceCadesSignature = doc.ForceCadesSignature,
            StatusUpdateReason = doc.StatusUpdateReason,
            StatusUpdatedBy = doc.StatusUpdatedBy != null ? this.toDisplayModel(doc.StatusUpdatedBy) : null,
            AccessValidationType = doc.AccessValidationType
        };

        return d;
    }

    /// <summary>
    /// A document of a participant's recent pending list, from what that list reads of it (name, status,
    /// dates, organization and folder; no flow, signature or creator).
    /// </summary>
    public DocumentModel ToModel(DocumentUser du, Guid userId)
    {
        // du.Document and its Subscription must be loaded, and Folder must be loaded when FolderId
        // is set. Ownership is checked against the explicit userId argument, not against the
        // document user.
        var doc = du.Document;
        return new DocumentModel
        {
            Id = doc.Id,
            Name = doc.Name,
            IsDeleted = doc.IsDeleted,
            Status = doc.Status,
            IsConcluded = doc.IsConcluded,
            Folder = doc.FolderId != null ? ToModel(doc.Folder) : null,
            Organization = doc.Subscription.OwnerId == null ? ToOrganizationModel(doc.Subscription) : null,
            IsOwner = doc.Subscription.OwnerId != null && doc.Subscription.OwnerId == userId,
            CreationDate = doc.CreationDate,
            UpdateDate = doc.UpdateDate,
        };
    }

    /// <summary>
    /// Assembles what a participant sees on a public action page: the document info, attachments,
    /// the pending action, per-action summaries and the caller's own identity data. ruleUserStatus
    /// fills both SignRuleUserStatus and RuleUserStatus. Deleted identifiers are dropped.
    /// Attachments, Files and FlowActions stay null when their sources are null.
    /// </summary>
    public PublicActionInfoModel ToInfoModel(
        Guid flowActionId,
        Document doc,
        FlowAction? pendingFlowAction,
        bool isTicketExpired,
        string? userIdentifier,
        string qrCode,
        ActionStatus actionStatus,
        Guid? userId,
        string? userEmail,
        string userName,
        FlowActionDto.FlowActionTicketAuthenticationType ticketAuthenticationType,
        bool HideDownloadOptionForPendingDocuments,
        bool showSignerIdentifier,
        bool signerPositioningEnabled,
        AutomaticSignaturePositioningModes automaticSignaturePositioning,
        List<Identifier> identifiers,
        List<DocumentFile>? files = null,
        List<string>? pendingSignatureTickets = null,
        ActionStatus? ruleUserStatus = null,
        IdentifierTypes? identifierType = null)
    {
        // The same ticketAuthenticationType is used for the pending flow action and for every flow
        // action summary, so all of them see the action through the same ticket kind.
        return new PublicActionInfoModel
        {
            FlowActionId = flowActionId,
            Document = ToInfoModel(
                doc,
                qrCode,
                signerPositioningEnabled,
                automaticSignaturePositioning,
                showSignerIdentifier),
            Attachments = doc.Attachments?.ConvertAll(a => ToModel(a)),
            
            PendingFlowAction = pendingFlowAction != null
                ? ToModel(pendingFlowAction, ticketAuthenticationType)
                : null,
            ActionStatus = actionStatus,
            SignRuleUserStatus = ruleUserStatus,
            RuleUserStatus = ruleUserStatus,
            Identifier = userIdentifier,
            Identifiers = toActiveIdentifierModels(identifiers),
            IdentifierType = identifierType,
            EmailAddress = userEmail,
            Name = userName,
            UserId = userId,
            IsTicketExpired = isTicketExpired,
            Files = files?.ConvertAll(ToModel),
            PendingSignatureTickets = pendingSignatureTickets,

            FlowActions = doc.FlowActions?.ConvertAll(fa => toInfoModel(fa, ticketAuthenticationType)),

            HideDownloadOptionForPendingDocuments = HideDownloadOptionForPendingDocuments
        };
    }

    /// <summary>
    /// The folder a document or item sits in, with its organization's name.
    /// </summary>
    public Api.Folders.FolderInfoModel ToModel(Folder folder)
    {
        // OrganizationName is null when the folder's subscription is not loaded.
        return new Api.Folders.FolderInfoModel
        {
            Id = folder.Id,
            Name = folder.Name,
            ParentId = folder.ParentFolderId,
            OrganizationName = folder.Subscription?.Name,
        };
    }

    /// <summary>
    /// The organization (a subscription with no owner) a document, folder or billing page shows.
    /// </summary>
    public Api.Organizations.OrganizationInfoModel ToOrganizationModel(Subscription subscription)
    {
        // Owner stays null when the subscription has no loaded owner.
        return new Api.Organizations.OrganizationInfoModel
        {
            Id = subscription.Id,
            Name = subscription.Name,
            Identifier = subscription.Identifier,
            Owner = subscription.Owner == null ? null : new Api.Organizations.OrganizationOwnerInfoModel
            {
                Id = subscription.Owner.Id,
                Name = subscription.Owner.Name,
                SocialName = subscription.Owner.SocialName,
            },
        };
    }

    /// <summary>
    /// The observer's own e-mail address, when set, replaces the user's account address in the
    /// participant model.
    /// </summary>
    public Api.Observers.ObserverModel ToObserverModel(Observer observer)
    {
        return new Api.Observers.ObserverModel
        {
            Id = observer.Id,
            User = ToParticipantUserModel(observer.User, observer.EmailAddress),
            NotificationLanguage = observer.NotificationLanguage,
        };
    }

    /// <summary>
    /// The participant data of a user for a flow action, rule member or observer: the action's own
    /// e-mail, phone and operator e-mail win over the user's account values.
    /// </summary>
    public ParticipantUserModel ToParticipantUserModel(User user, string? emailAddress = null, string? phone = null,
        string? operatorEmail = null, IdentifierTypes? identifierType = null)
    {
        // OperatorEmail and IdentifierType come only from the arguments. Identifier is always the
        // user's account value, whatever the action holds.
        return new ParticipantUserModel
        {
            Id = user.Id,
            Name = user.Name,
            SocialName = user.SocialName,
            Email = emailAddress ?? user.EmailAddress,
            Phone = phone ?? user.Phone,
            OperatorEmail = operatorEmail,
            IdentifierType = identifierType,
            Identifier = user.Identifier,
        };
    }

    /// <summary>
    /// A null list stays null rather than becoming empty. Marks flagged as auto-positioned are left
    /// out, so only the marks a sender placed are returned.
    /// </summary>
    private List<DocumentMarkModel>? toSenderMarkModels(List<DocumentMark>? marks)
    {
        if(marks == null)
        {
            return null;
        }
        
        return marks
               .Where(dm => !dm.IsAutoPositioned)
               .Select(ToModel)
               .ToList();
    }

    /// <summary>
    /// Reuses the generic agent conversion for id, type and name, then sets the social name through
    /// the formatter, which takes the agent entity rather than the converted model.
    /// </summary>
    private AgentDisplayModel toDisplayModel(Agent agent)
    {
        var am = ToModel(agent);

        var displayModel = new AgentDisplayModel() { Id = am.Id, Type = am.Type, Name = am.Name };

        displayModel.SocialName = this.socialNameFormatter.GetSocialName(agent);

        return displayModel;
    }

    /// <summary>
    /// Builds the reduced per-action view of the public page from the full flow action model.
    /// RuntimeUtils.CopyAll fills the info model from the full model first, and the participant
    /// fields set after it are layered on top.
    /// </summary>
    private FlowActionInfoModel toInfoModel(FlowAction flowAction, FlowActionDto.FlowActionTicketAuthenticationType ticketAuthenticationType)
    {
        var model = ToModel(flowAction, ticketAuthenticationType);

        var infoModel = new FlowActionInfoModel();

        RuntimeUtils.CopyAll(model, infoModel);

        // Null when the action has no user, which happens for rule-based actions whose
        // participants are listed separately below.
        infoModel.ParticipantName =  model.User != null ? this.socialNameFormatter.GetDisplayName(model.User.Name, model.User.SocialName) : null;
        // A sign-rule member counts as having signed as soon as a SignatureDate exists. Its raw
        // Name is used, not the display name.
        infoModel.SignRuleParticipants = model.SignRuleUsers?.ConvertAll(sr => new SignRuleParticipantInfoModel
        {
            Name = sr.Name,
            HasSigned = sr.SignatureDate != null
        });

        // A rule member counts as having completed once CompleteActionDate exists. Here the name
        // goes through the display-name formatter, unlike the sign-rule list above.
        infoModel.RuleParticipants = model.RuleUsers?.ConvertAll(sr => new RuleParticipantInfoModel
        {
            Name = this.socialNameFormatter.GetDisplayName(sr.Name, sr.SocialName),
            HasCompleted = sr.CompleteActionDate != null
        });
        return infoModel;
    }

    /// <summary>
    /// The document part of the public action page. It takes an already built qrCode instead of
    /// building one, and adds signature type, security context, timestamp and positioning settings.
    /// It carries no flow actions or observers; the caller adds those separately.
    /// </summary>
    public DocumentInfoModel ToInfoModel(
        Document doc,
        string qrCode,
        bool signerPositioningEnabled,
        AutomaticSignaturePositioningModes automaticSignaturePositioning,
        bool showSignerIdentifier)
    {
        return new DocumentInfoModel
        {
            Id = doc.Id,
            Key = doc.Key,
            Name = doc.Name,
            Filename = doc.Filename,
            FileSize = doc.FileSize,
            MimeType = doc.MimeType,
            HasSignature = doc.SignedDocument.CMSStorageId != null,
            HasDetectedPreExistingSignatures = doc.HasDetectedPreExistingSignatures,
            Folder = doc.FolderId != null ? ToModel(doc.Folder) : null,
            Organization = doc.Subscription.OwnerId == null ? ToOrganizationModel(doc.Subscription) : null,
            CreationDate = doc.CreationDate,
            UpdateDate = doc.UpdateDate,
            ExpirationDate = doc.ExpirationDate,
            ExpirationDateWithoutTime = this.getDateWithoutTimeInDefaultTimezone(doc.ExpirationDate),
            Status = doc.Status,
            IsConcluded = doc.IsConcluded,
            CreatedBy = new CreatorModel
            {
                Id = doc.CreatedById,
                Name = doc.CreatedBy.Name,
                SocialName = this.socialNameFormatter.GetSocialName(doc.CreatedBy)
            },
            Type = doc.Type,
            Description = doc.Description,
            NotaryType = doc.NotaryType,
            HasExternalFlow = doc.HasExternalFlow,
            AllowOperators = doc.AllowOperators,
            QRCode = qrCode,
            IsEnvelope = doc.IsEnvelope,
            ForceCadesSignature = doc.ForceCadesSignature,
            StatusUpdateReason = doc.StatusUpdateReason,
            StatusUpdatedBy = doc.StatusUpdatedBy != null ? this.toDisplayModel(doc.StatusUpdatedBy) : null,
            SignatureType = doc.SignatureType,
            SecurityContext = ToSecurityContextSimpleModel(doc.SecurityContext),
            TimestampEnabled = doc.TimestampEnabled,
            AccessValidationType = doc.AccessValidationType,
            SignerPositioningEnabled = signerPositioningEnabled,
            AutomaticSignaturePositioning = automaticSignaturePositioning,
            SignatureSheetFirstPage = doc.SignatureSheetFirstPage,
            ShowSignerIdentifier = showSignerIdentifier,
        };
    }

    /// <summary>
    /// A null date gives null, so documents without an expiration carry no date string. Otherwise
    /// the result is a date-only string in the form four-digit year, two-digit month, two-digit
    /// day, with no time part.
    /// </summary>
    private string? getDateWithoutTimeInDefaultTimezone(DateTimeOffset? date)
    {
        if(date == null)
        {
            return null;
        }

        return this.dateFormatter.FormatDate(date.Value, "yyyy-MM-dd", useSpecificTimeZone: false);
    }

    /// <summary>
    /// IsEnvelopePart is true only for files of type EnvelopePart. StartPage is exposed as
    /// EnvelopeStartPage so the client can place the part within the envelope.
    /// </summary>
    public DocumentFileModel ToModel(DocumentFile file)
    {
        return new DocumentFileModel
        {
            Id = file.Id,
            Name = file.Name,
            IsSigned = file.IsSigned,
            IsEnvelopePart = file.Type == Site.Classes.DocumentFileTypes.EnvelopePart,
            EnvelopeStartPage = file.StartPage,
            NumberPages = file.NumberPages,
            Filename = file.Filename,
            MimeType = file.MimeType,
            CreationDate = file.CreationDate
        };
    }
    
     /// <summary>
     /// The detailed document view for an authenticated caller. It starts from ToModel(Document,
     /// userId), then adds permissions from the claims, the caller's pending ids, files,
     /// attachments, notified e-mails, tags and the signature and positioning settings.
     /// </summary>
     public DocumentModel ToModel(Document doc, DocumentUser? documentUser, ClaimsPrincipal claims, bool HideDownloadOptionForPendingDocuments,  bool showSignerIdentifier,
        bool signerPositioningEnabled,
        AutomaticSignaturePositioningModes automaticSignaturePositioning,
        List<DocumentFile>? files = null, List<NotifiedEmailData>? notifiedEmails = null)
    {
        // The document user's UserId is what decides IsOwner; with no document user, IsOwner is
        // false.
        var model = this.ToModel(doc, documentUser?.UserId);

        model.Permissions = this.ToPermissionsModel(doc, claims);

        // The pending signer, approver and rule ids are only known through the caller's
        // DocumentUser row, so without one they are left untouched.
        if(documentUser != null)
        {
            model.Pending.SignerId = documentUser.SignerId;
            model.Pending.ApproverId = documentUser.ApproverId;
            model.Pending.SignRuleId = documentUser.SignRuleId;
            model.Pending.ApproverRuleId = documentUser.ApproverRuleId;
        }

        // Files and attachments are assigned only when non-empty, so an empty list leaves those
        // properties at their model defaults rather than setting an empty collection.
        if(files != null && files.Count > 0)
        {
            model.Files = files.ConvertAll(f => ToModel(f));
        }

        var attachments = doc.Attachments;

        if(attachments != null && attachments.Count > 0)
        {
            model.Attachments = attachments.ConvertAll(a => this.ToModel(a));
        }

        // Null notified e-mails stay null in both properties. Otherwise the e-mail strings are
        // projected into NotifiedEmails and the full records are kept in NotifiedEmailsData.
        model.NotifiedEmails = notifiedEmails?.ConvertAll(e => e.Email);
        model.NotifiedEmailsData = notifiedEmails;
        model.Tags = ToModel(doc.DocumentTags);
        model.Key = doc.Key;
        model.HideDownloadOptionForPendingDocuments = HideDownloadOptionForPendingDocuments;
        model.ShowSignerIdentifier =  showSignerIdentifier;
        model.SignatureType = doc.SignatureType;
        model.SecurityContext = ToSecurityContextSimpleModel(doc.SecurityContext);
        model.TimestampEnabled = doc.TimestampEnabled;
        model.SignerPositioningEnabled = signerPositioningEnabled;
        model.AutomaticSignaturePositioning = automaticSignaturePositioning;
        model.SignatureSheetFirstPage = doc.SignatureSheetFirstPage;
        return model;
    }

    /// <summary>
    /// Events read from the list carry no details object; only the detailed event request supplies
    /// one.
    /// </summary>
    public DocumentEventModel ToModel(DocumentEventDto ev)
    {
        return ToModel(ev.Event, ev.UserAgent, eventDetailsObject: null);
    }

    /// <summary>
    /// Builds an audit trail entry. The agent comes from the event itself; the IP address and the
    /// details flag are parsed from the pipe-separated Details string. eventDetailsObject is passed
    /// through as Details unchanged.
    /// </summary>
    public DocumentEventDetailsModel ToModel(Event<Subscription, Agent, SubscriptionAccess, Api.EventTypes, Api.EntityTypes, Api.Roles, Api.RootRoles> ev, string? userAgent, object? eventDetailsObject)
    {
        var agent = ev.Agent != null ? this.toDisplayModel(ev.Agent) : null;  

        // Limited-ticket signers and approvers have no agent on the event, so their identity can
        // only be recovered from the details text.
        if(agent == null && !string.IsNullOrEmpty(ev.Details))
        {
            //add name of third party signer in the signature event details
            if(ev.Type == EventTypes.SignDocumentWithLimitedTicket || ev.Type == EventTypes.ApproveDocumentWithLimitedTicket)
            {
                // The first GUID anywhere in the details is taken as the signer's user id.
                var userId = ev.Details.GetFirstGuidInString();

                var tempStr = "by ";
                // The name lies between the first "by " and the last " (". For example, in
                // "...signed by N (more)", start moves past "by " and end points at " (", so the
                // substring is "N".
                var start = ev.Details.IndexOf(tempStr);

                var tempStr2 = " (";
                var end = ev.Details.LastIndexOf(tempStr2);

                // If no GUID is found, a marker is missing, or " (" does not come after "by ", the
                // agent stays null and the event is shown without one.
                if(userId != null && start > -1 && end > start)
                {
                    start += tempStr.Length;
                    agent = new AgentDisplayModel(){ Id = userId.Value, Name = ev.Details.Substring(start, end - start), Type = Spa.Api.AgentTypes.User};
                }
            }
        }

        // Empty entries from doubled or trailing pipes are dropped. With null Details,
        // detailsPairs is null and both derived values below end up null or false.
        var detailsPairs = ev.Details?.Split("|", StringSplitOptions.RemoveEmptyEntries);
        var ipPrefix = "ip:";
        // The first entry starting with "ip:" wins, and its text after the prefix is the address;
        // an entry "ip:<addr>" yields "<addr>".
        var ipAddress = detailsPairs?.FirstOrDefault(s => s.StartsWith(ipPrefix))?.Substring(ipPrefix.Length);

        // Check if there is "jsonBlobId:" in details
        var blobPrefix = "jsonBlobId:";
        // The lifted comparison is false when no entry starts with "jsonBlobId:", and true when
        // one does, since the prefix alone makes the length positive. HasDetails tells the client
        // that a details object can be requested.
        bool hasDetails = detailsPairs?.FirstOrDefault(s => s.StartsWith(blobPrefix))?.Length > 0;
     
        return new DocumentEventDetailsModel()
        {
            Id = ev.Id,
            Agent = agent,
            Date = ev.Date,
            Type = ev.Type,
            IpAddress = ipAddress,
            HasDetails = hasDetails,
            UserAgent = userAgent, 
            Details = eventDetailsObject
        };
    }

    /// <summary>
    /// att.CreatedBy must be loaded, because the creator's name and social name are read from it.
    /// </summary>
    public AttachmentModel ToModel(Attachment att)
    {
        return new AttachmentModel
        {
            Id = att.Id,
            CreatedBy = new CreatorModel { Id = att.CreatedById, Name = att.CreatedBy.Name, SocialName = this.socialNameFormatter.GetSocialName(att.CreatedBy) },
            Name = att.Name,
            MimeType = att.MimeType,
            FileSize = att.FileSize,
            Filename = att.Filename,
            CreationDate = att.CreationDate,
            UpdateDate = att.UpdateDate,
            IsPrivate = att.IsPrivate
        };
    }

    /// <summary>
    /// The common core of every document webhook payload: id, name, folder, organization, dates and
    /// creator. It needs Subscription and CreatedBy loaded, and Folder too when FolderId is set.
    /// </summary>
    public DocumentInformationModel ToDocumentInformationModel(Document doc)
    {
        return new DocumentInformationModel()
               {
                   Id = doc.Id,
                   Name = doc.Name,
                   Folder = doc.FolderId != null ? ToModel(doc.Folder) : null,
                   Organization = doc.Subscription.OwnerId == null ? ToOrganizationModel(doc.Subscription) : null,
                   CreationDate = doc.CreationDate,
                   UpdateDate = doc.UpdateDate,

                   CreatedBy = new CreatorModel
                               {
                                   Id = doc.CreatedById,
                                   Name = doc.CreatedBy.Name,
                                   SocialName = this.socialNameFormatter.GetSocialName(doc.CreatedBy)
                               }
               };
    }

    /// <summary>
    /// A concluded event adds nothing beyond the shared document information.
    /// </summary>
    public DocumentConcludedModel ToDocumentConcludedModel(Document doc)
    {
        return new DocumentConcludedModel(this.ToDocumentInformationModel(doc)){};
    }

    /// <summary>
    /// Each document is converted on its own; an empty list gives an empty Documents list.
    /// </summary>
    public DocumentsCreatedModel ToDocumentCreatedModel(List<Document> docs)
    {
        return new DocumentsCreatedModel()
               {
                   Documents = docs.ConvertAll(d => this.ToDocumentInformationModel(d))
               };
    }

    /// <summary>
    /// The date is the action's UpdateDate, so it reflects the action's last change. Identity
    /// fields come from the user's account, not from the e-mail or identifier stored on the action.
    /// </summary>
    public FlowActionUpdatedModel ToUpdatedModel(FlowAction action, User user)
    {
        return new FlowActionUpdatedModel()
               {
                   FlowActionId = action.Id,
                   Date = action.UpdateDate,
                   UserId = user.Id,
                   Identifier = user.Identifier,
                   EmailAddress = user.EmailAddress,
                   Name = user.Name,
               };
    }

    /// <summary>
    /// Wraps the updated-action data as the signature of a signed-document payload.
    /// </summary>
    public DocumentSignedModel ToDocumentSignedModel(Document doc, FlowAction action, User user)
    {
        return new DocumentSignedModel(this.ToDocumentInformationModel(doc))
               {
                   Signature = new SignatureModel(this.ToUpdatedModel(action, user))
               };
    }

    /// <summary>
    /// Same as the signed payload, with the action data presented as an approval.
    /// </summary>
    public DocumentApprovedModel ToDocumentApprovedModel(Document doc, FlowAction action, User user)
    {
        return new DocumentApprovedModel(this.ToDocumentInformationModel(doc))
               {
                   Approval = new ApprovalModel(this.ToUpdatedModel(action, user))
               };
    }

    /// <summary>
    /// The refusal model is passed in already built and attached unchanged.
    /// </summary>
    public DocumentRefusedModel ToDocumentRefusedModel(Document doc, RefusalModel refusal)
    {
        return new DocumentRefusedModel(this.ToDocumentInformationModel(doc))
               {
                   Refusal = refusal
               };
    }

    /// <summary>
    /// Reason and author are read from the document's last status update, the same fields the
    /// paused payload reads, so the document must hold the cancel update when this runs.
    /// </summary>
    public DocumentCanceledModel ToDocumentCanceledModel(Document doc)
    {
        return new DocumentCanceledModel(this.ToDocumentInformationModel(doc))
               {
                   Reason = doc.StatusUpdateReason,
                   CanceledBy = doc.StatusUpdatedBy != null ? this.toDisplayModel(doc.StatusUpdatedBy) : null
               };
    }
    
    /// <summary>
    /// Relies on the same status-update fields as the cancel payload, so they must describe the
    /// pause.
    /// </summary>
    public DocumentPausedModel ToDocumentPausedModel(Document doc)
    {
        return new DocumentPausedModel(this.ToDocumentInformationModel(doc))
               {
                   Reason = doc.StatusUpdateReason,
                   PausedBy = doc.StatusUpdatedBy != null ? this.toDisplayModel(doc.StatusUpdatedBy) : null
               };
    }
    
    /// <summary>
    /// Takes the resuming agent as an argument instead of reading StatusUpdatedBy. A null agent
    /// gives a null ResumedBy.
    /// </summary>
    public DocumentResumedModel ToDocumentResumedModel(Document doc, Agent resumedBy)
    {
        return new DocumentResumedModel(this.ToDocumentInformationModel(doc))
               {
                   ResumedBy = resumedBy != null ? this.toDisplayModel(resumedBy) : null
               };
    }

    /// <summary>
    /// ExpirationDate must have a value: the null-forgiving .Value throws InvalidOperationException
    /// for a document with no expiration date.
    /// </summary>
    public DocumentExpiredModel ToDocumentExpiredModel(Document doc)
    {
        return new DocumentExpiredModel(this.ToDocumentInformationModel(doc))
               {
                   ExpirationDate = doc.ExpirationDate!.Value,
                   ExpirationDateWithoutTime = getDateWithoutTimeInDefaultTimezone(doc.ExpirationDate)
               };
    }
}
