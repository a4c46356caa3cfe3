/*
 * Builds localized notification e-mails about documents, flows, observers, reports and accounts.
 * Each public method fills a dictionary of HtmlValue placeholders for a named template. Text comes
 * from CustomLocalizerService, and links come from MailFormatter or from URIs derived once in the
 * constructor. Repeated markup such as document tables is assembled in a StringBuilder and handed
 * over through BypassSecurityTrust. Every public method ends in formatWithCommonValuesAsync, which
 * resolves per-subscription mail settings from an instance cache and calls
 * MailFormatter.FormatMailWithOrganizationSettings. LoadMailSettingsAsync can fill that cache in
 * bulk before a batch; any miss is loaded on demand, one subscription at a time.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Esta classe gera os e-mails dependendo do idioma. Criada para facilitar a manutenção, 
/// adição e personalização da gestão de registros de usuários
/// </summary>
public class SignerMailFormatter
{
    /// <summary>
    /// MailFormatter renders the final template and builds most public and private links. The other
    /// injected services supply localized text, configuration, identifier handlers, JSON parsing
    /// and stored settings.
    /// </summary>
    private readonly MailFormatter mailFormatter;
    private readonly CustomLocalizerService customLocalizerService;
    private readonly IOptions<HsmConfig> hsmConfig;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    private readonly JsonService jsonService;
    private readonly SettingRepository settingRepository;

    /// <summary>
    /// These absolute links are computed once in the constructor, so every e-mail formatted by this
    /// instance shares the same base addresses.
    /// </summary>
    private readonly Uri documentListUri;
    private readonly Uri privateAreaUri;
    private readonly Uri siteUri;
    private readonly Uri validationLinkUri;
    private readonly Uri publicBatchSignUri;
    private readonly SignerDateFormatter dateFormatter;
    /// <summary>
    /// Per-instance cache of organization mail settings, keyed by subscription id. A null value
    /// records that the subscription has no usable stored settings. It still counts as a hit, so
    /// that subscription is not queried again.
    /// </summary>
    private readonly Dictionary<Guid, OrganizationMailSettingsModel> organizationsMailSettingsCache = [];

    /// <summary>
    /// Opening markup of every content table built here. Rows are appended between it and tableEnd,
    /// so each append of tableStart is paired with one tableEnd in every method below.
    /// </summary>
    private const string tableStart = "<table style=\"border-collapse:collapse;border-spacing:0;display:table;padding:0;text-align:left;vertical-align:top;width:100%;\"><tbody>";
    private const string tableEnd = "</tbody></table>";
    /// <summary>
    /// Style attribute for links and their bold text. The {{ThemeLinkColor}} token is kept
    /// literally in the markup, because this class never substitutes it.
    /// </summary>
    private const string anchorStyle = "style=\"text-decoration: none; font-weight:400; color: #{{ThemeLinkColor}};\"";

    public SignerMailFormatter(
        MailFormatter mailFormatter,
        CustomLocalizerService customLocalizerService,
        IOptions<HsmConfig> hsmConfig,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IOptions<GeneralConfig> generalConfig,
        IdentifierHandlerProvider identifierHandlerProvider,
        JsonService jsonService,
        SettingRepository settingRepository,
        SignerDateFormatter dateFormatter)
    {
        // siteUri is the base for the relative links. Paths that start with a slash, such as the
        // document list and private area, replace the whole path of SiteUrl. Paths without one,
        // such as validate/ later on, resolve against its last directory.
        siteUri = new Uri(generalConfig.Value.SiteUrl);
        // The validation and public batch signature addresses come from AppGeneralConfig helpers
        // given the general configuration. FormatCompletedFastSignatureAsync and
        // FormatPendingActionNotificationAsync build their links on them.
        validationLinkUri = appGeneralConfig.Value.GetDocumentValidationUri(generalConfig.Value);
        documentListUri = new Uri(siteUri, "/private/documents");
        privateAreaUri = new Uri(siteUri, "/private/");
        publicBatchSignUri = appGeneralConfig.Value.GetPublicBatchSignUri(generalConfig.Value.GetSiteUri());
        this.mailFormatter = mailFormatter;
        this.customLocalizerService = customLocalizerService;
        this.hsmConfig = hsmConfig;
        this.appGeneralConfig = appGeneralConfig;
        this.generalConfig = generalConfig;
        this.identifierHandlerProvider = identifierHandlerProvider;
        this.jsonService = jsonService;
        this.settingRepository = settingRepository;
        this.dateFormatter = dateFormatter;
    }

    /// <summary>
    /// Prefetches settings for many subscriptions with one repository query instead of one query
    /// per later e-mail. Distinct and the cache filter make sure each id is added at most once, so
    /// Add never meets an existing key. For example, ids A, A, B with A already cached leave only B
    /// to load.
    /// </summary>
    public async Task LoadMailSettingsAsync(IEnumerable<Guid> subscriptionIds)
    {
        List<Guid> subscriptionIdsToCache = subscriptionIds.Distinct().Where(s => !organizationsMailSettingsCache.ContainsKey(s)).ToList();
        if (subscriptionIdsToCache.Count > 0)
        {
            // Reads only the mail settings key, and only for the ids that are not yet cached.
            List<Setting> organizationMailSettingsList = await settingRepository.SelectByKeySubscriptionIdsAsync(Classes.Constants.Settings.MailSettingsJsonStorageId.Key, subscriptionIdsToCache);
            Dictionary<Guid, Setting> organizationMailSettings = organizationMailSettingsList.ToSafeDictionary(oms => oms.SubscriptionId.Value);
            // Ids with no matching row, or with an empty value, are cached as null.
            // getOrAddMailSettingsAsync then treats them as resolved and skips the database.
            foreach (Guid subscriptionId in subscriptionIdsToCache)
            {
                if (organizationMailSettings.TryGetValue(subscriptionId, out Setting mailSetting) && !string.IsNullOrEmpty(mailSetting.Value))
                    organizationsMailSettingsCache.Add(subscriptionId, await jsonService.GetMailSettingsModelAsync(organizationMailSettings[subscriptionId].Value));
                else
                    organizationsMailSettingsCache.Add(subscriptionId, null);
            }
        }
    }

    /// <summary>
    /// Returns the cached settings for one subscription, querying and parsing them on the first
    /// request. A null result is cached as well.
    /// </summary>
    private async Task<OrganizationMailSettingsModel> getOrAddMailSettingsAsync(Guid subscriptionId)
    {
        if (organizationsMailSettingsCache.ContainsKey(subscriptionId))
            return organizationsMailSettingsCache[subscriptionId];

        Setting mailSetting = await settingRepository.SelectByKeyAsync(Classes.Constants.Settings.MailSettingsJsonStorageId.Key,null, subscriptionId);
        // A missing row (mailSetting null) or an empty value yields null settings, and no JSON
        // parsing is attempted.
        OrganizationMailSettingsModel mailSettingsModel = string.IsNullOrEmpty(mailSetting?.Value) ? null : await jsonService.GetMailSettingsModelAsync(mailSetting.Value);
        organizationsMailSettingsCache.Add(subscriptionId, mailSettingsModel);
        return mailSettingsModel;
    }

    /// <summary>
    /// Shared last step of every public method. Without a subscription id no organization settings
    /// are looked up, and null is passed on to FormatMailWithOrganizationSettings.
    /// </summary>
    private async Task<FormattedMailMessage> formatWithCommonValuesAsync(string subject, string templateName, Dictionary<string, HtmlValue> values, string recipientName = null, Guid? subscriptionId = null)
    {
        OrganizationMailSettingsModel organizationMailSettings = subscriptionId != null
            ? await getOrAddMailSettingsAsync(subscriptionId.Value)
            : null;
        return mailFormatter.FormatMailWithOrganizationSettings(subject, templateName, values, recipientName, organizationMailSettings);
    }

    /// <summary>
    /// Batch overload. Organization settings apply only when the collection does not span several
    /// subscriptions; the id is then taken from the first item, so Collection needs at least one
    /// entry. A mixed batch is formatted with no subscription id.
    /// </summary>
    private async Task<FormattedMailMessage> formatWithCommonValuesAsync(string subject, string templateName, Dictionary<string, HtmlValue> values, string recipientName, ParticipantNotificationCollectionDto notificationCollection)
    {
        return await formatWithCommonValuesAsync(subject, templateName, values, recipientName, subscriptionId: !notificationCollection.HasMultipleSubscriptions ? notificationCollection.Collection.First().Doc.SubscriptionId : null);
    }

    /// <summary>
    /// Single-document signature request. The template starts as MultipleInfo and may be switched
    /// by the HSM and QR code branches below. Those branches never both run, because the QR code
    /// branch requires HSM to be disabled.
    /// </summary>
    public async Task<FormattedMailMessage> FormatPendingSignatureNotificationAsync(Document doc, string ticket, string recipient)
    {
        // The public link carries the ticket, so the recipient can open the signing page straight
        // from the e-mail.
        Uri publicUri = mailFormatter.GetPublicSignatureUri(doc.Key, ticket);
        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "PendingSignature"), doc.Name);
        HtmlValue intro = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "PendingSignatureText"), doc.Name, doc.CreatedBy.Name);

        // An empty description gives empty content instead of an empty description block.
        string description = !string.IsNullOrEmpty(doc.Description) ? mailFormatter.BuildDescriptionHtml(doc.Description) : string.Empty;
        string template = "MultipleInfo";

        Dictionary<string, HtmlValue> values = new()
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(description),
            ["buttonLink"] = publicUri,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        // With HSM enabled, a link to the private signing page is added under extraLink and
        // extraLinkMessage, and the template becomes MultipleInfoWithLink.
        if (hsmConfig.Value != null && hsmConfig.Value.Enabled)
        {
            Uri privateSignLink = mailFormatter.BuildPrivateSignUri(doc);
            values.Add("extraLink", privateSignLink);
            values.Add("extraLinkMessage", customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ExtraLinkMessage"));
            template = "MultipleInfoWithLink";
        }

        // Caso as configurações de envio de qr code por e-mail estiverem habilitadas e não o assinador estiver utilizando o Hsm
        if (appGeneralConfig.Value.IncludeQrCodeInEmailNotifications && !hsmConfig.Value.Enabled)
        {
            // The QR code image is generated from the document key, the ticket and SiteUrl. It is
            // embedded as a base64 image string under qrCode, with a localized label, and the
            // template switches to MultipleInfoWithQrCode.
            string qrCodeImageBase64 = DocumentService.GetPublicSignatureQRCodeImageBase64(doc.Key, ticket, new Uri(generalConfig.Value.SiteUrl));
            values.Add("qrCode", mailFormatter.GetBase64ImageString(qrCodeImageBase64));
            values.Add("qrCodeLabel", customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "SignWithQrCode"));
            template = "MultipleInfoWithQrCode";
        }

        // The document's subscription id is passed on, so organization mail settings follow the
        // document.
        return await formatWithCommonValuesAsync(subject, template, values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Digest for observers: one linked row per distinct document, capped by
    /// MaximumItemsInBatchNotifications. The intro names the creators of the documents.
    /// </summary>
    public async Task<FormattedMailMessage> FormatObserversNotificationAsync(List<(Guid observerId, Document doc)> observersDocs, IObserverTicketProvider observerTicketProvider, string recipient, Guid? subscriptionId)
    {
        // Creator names are deduplicated but taken from every entry, including documents later cut
        // off by the cap. They are joined with a comma and no space.
        string submissionList = string.Join(",", observersDocs.Select(o => o.doc.CreatedBy.Name).Distinct().ToList());
        HtmlValue intro = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ObserversIntro"), submissionList);

        StringBuilder sb = new();
        string style = "style=\"text-align: center;\"";
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";
        // With an empty list, no heading or table is written and the content stays empty.
        if (observersDocs.Any())
        {
            sb.Append($"<h3 {style}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Documents")}:</h3>");
            sb.Append(tableStart);

            // Limitar a quantidade de documentos no e-mail
            int maximumItemsQuantity = this.appGeneralConfig.Value.MaximumItemsInBatchNotifications;
            // Entries are grouped by document id, so a document listed for several observers
            // yields one row. Take keeps the first groups in input order; for example, 12 entries
            // over 8 documents with a cap of 5 give 5 rows.
            foreach (IGrouping<Guid, (Guid observerId, Document doc)> observerDocGroup in observersDocs.GroupBy(o => o.doc.Id).Take(maximumItemsQuantity))
            {
                // The link for a grouped document uses the observer id of its first entry only.
                Guid observerId = observerDocGroup.First().observerId;
                Document document = observerDocGroup.First().doc;

                // The ticket provider is consulted only for rows that are actually displayed.
                Uri publicObserverUri = await mailFormatter.GetPublicObserverUriAsync(document, observerId, observerTicketProvider);
                sb.Append(rowStart);
                // The third argument decides whether the cell gets a bottom border. It is computed
                // by comparing this row's observer id with the observer id of the last entry in
                // the whole list.
                sb.Append(formatDocumentsLinkTableRow(JamesFormatter.ToSafeHtml(document.Name), publicObserverUri.AbsoluteUri, observerId != observersDocs.Last().observerId));
                sb.Append(rowEnd);
            }

            sb.Append(tableEnd);
        }

        Dictionary<string, HtmlValue> values = new()
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(sb.ToString()),
            ["buttonLink"] = documentListUri,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocuments"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "ObserversDocuments");
        // Uses MultipleInfo with the document list as the button target; the caller supplies the
        // subscription id.
        return await formatWithCommonValuesAsync(subject, "MultipleInfo", values, recipient, subscriptionId);
    }

    /// <summary>
    /// Digest of pending signatures and approvals for one recipient, with each document shown once.
    /// Each displayed row gets up to two links, sign and approve, each backed by a newly issued
    /// e-mail ticket. When public batch signing is on, the main button points to a batch page
    /// instead, and its ticket covers every pending action, not only the displayed ones.
    /// </summary>
    public async Task<FormattedMailMessage> FormatPendingActionNotificationAsync(ParticipantNotificationCollectionDto notificationCollection, string recipientEmail, IFlowActionTicketProvider flowActionTicketProvider, string recipient , Guid userId)
    {
        // Only flow-action notifications are used. At least one is required, because the
        // description is read from the first.
        List<ParticipantNotificationDto> flowActions = notificationCollection.CollectionFlowActions;

        // Agrupando as ações para remover múltiplas ações de um mesmo documento
        IEnumerable<IGrouping<Guid, ParticipantNotificationDto>> groupedActions = flowActions.GroupBy(n => n.Doc.Id);

        // Limitar a quantidade de documentos no e-mail
        int maximumItemsQuantity = appGeneralConfig.Value.MaximumItemsInBatchNotifications;
        // The displayed subset is a deferred LINQ query, so it is evaluated again each time it is
        // enumerated, including by Count() further down.
        IEnumerable<IGrouping<Guid, ParticipantNotificationDto>> displayedGroupedActions = groupedActions.Take(maximumItemsQuantity);

        // Garantindo que não existem nomes duplicados
        string submissionList = string.Join(",", flowActions.Select(n => n.Doc.CreatedBy.Name).Distinct().ToList());
        // The intro and the comparison below use the collection's CountDocuments, not the number
        // of rows displayed.
        int documentCount = notificationCollection.CountDocuments;
        // The description of the first notification's document is shown once, above the table, for
        // the whole digest.
        string description = flowActions.First().Doc.Description;

        StringBuilder sb = new();

        string style = "style=\"text-align: center;\"";
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";
        if (groupedActions.Any())
        {
            if (!string.IsNullOrEmpty(description))
                sb.Append(mailFormatter.BuildDescriptionHtml(description));

            sb.Append($"<h3 {style}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Documents")}:</h3>");
            sb.Append(tableStart);

            HtmlValue safeAnchorStyle = HtmlValue.BypassSecurityTrust(anchorStyle);
            foreach (IGrouping<Guid, ParticipantNotificationDto> group in displayedGroupedActions)
            {
                sb.Append(rowStart);

                List<HtmlValue> actions = [];

                // Only the first sign notification of a group gets a ticket and link; further sign
                // entries for the same document add nothing. The same holds for approvals below.
                ParticipantNotificationDto signAction = group.FirstOrDefault(fa => fa.Type == ParticipantNotificationType.Sign);
                if (signAction != null)
                {
                    // FlowActionId.Value is read directly, so every sign notification here must
                    // carry a flow action id.
                    string ticket = await flowActionTicketProvider.IssueEmailTicketAsync(signAction.FlowActionId.Value, recipientEmail, signAction.RuleUserId);
                    Uri signathurePublicSignUri = mailFormatter.GetPublicSignatureUri(group.First().Doc.Key, ticket);
                    // The href is the public signature URI built from the group's document key and
                    // the new ticket. The anchor style is passed in as the HtmlValue prepared
                    // above.
                    HtmlValue publicSignLink = HtmlValue.FromInterpolated($"<a href=\"{signathurePublicSignUri}\" {safeAnchorStyle} class=\"public-action-link\"><strong {safeAnchorStyle}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Sign")}</strong></a>");
                    actions.Add(publicSignLink);
                }

                ParticipantNotificationDto approveAction = group.FirstOrDefault(fa => fa.Type == ParticipantNotificationType.Approve);
                if (approveAction != null)
                {
                    string ticket = await flowActionTicketProvider.IssueEmailTicketAsync(approveAction.FlowActionId.Value, recipientEmail, approveAction.RuleUserId);
                    Uri publicApprovalUri = mailFormatter.GetPublicApprovalUri(group.First().Doc.Key, ticket);
                    HtmlValue publicApproveLink = HtmlValue.FromInterpolated($"<a href=\"{publicApprovalUri}\" {safeAnchorStyle} class=\"public-action-link\"><strong {safeAnchorStyle}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Approve")}</strong></a>");
                    actions.Add(publicApproveLink);
                }

                // The document name goes in the left cell and the links, joined by " - ", in the
                // right. A group with neither sign nor approve entries gets an empty right cell.
                // Every row gets a bottom border.
                sb.Append(formatTableRow(JamesFormatter.ToSafeHtml(group.First().Doc.Name), string.Join(" - ", actions), true));
                sb.Append(rowEnd);
            }

            // After the table, the localized ButtonViewAllDocuments text is appended only when the
            // hide flag is off and the displayed count differs from documentCount. For example, a
            // cap of 10 with 15 documents gives 10 != 15, so the text appears; 4 displayed of 4
            // adds nothing.
            sb.Append(tableEnd);

            // Make "View Documents" button hidden if the limit of documents is not reached
            if (!appGeneralConfig.Value.HideMultipleDocumentNotificationViewDocumentsButton && displayedGroupedActions.Count() != documentCount)
                sb.Append(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ButtonViewAllDocuments"));
        }

        // The same hide flag selects the template without a button, though buttonLink is still
        // placed in values.
        string template = "MultipleInfo";
        if (appGeneralConfig.Value.HideMultipleDocumentNotificationViewDocumentsButton)
        {
            template = "MultipleInfoWithoutButton";
        }
        HtmlValue intro = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "PendingActionIntroPlural"),
           documentCount, submissionList);

        Uri buttonLink = documentListUri;
        // For batch signing, every action in every group becomes a TicketAction of document id,
        // flow action id and rule user id. One ticket is issued for the recipient e-mail and
        // userId and set as the ticket query parameter on publicBatchSignUri.
        if (appGeneralConfig.Value.PublicBatchSignatureEnabled)
        {
            var documents = groupedActions.SelectMany(group => group, (group, action) => new FlowActionDto.TicketAction(action.Doc.Id, action.FlowActionId.Value, action.RuleUserId)).ToList();
            string ticket = await flowActionTicketProvider.IssueMultipleActionInEmailTicketAsync(documents, recipientEmail, userId);
            buttonLink = publicBatchSignUri.AddOrSetQueryParam("ticket", ticket);
        }

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(sb.ToString()),
            ["buttonLink"] = buttonLink,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocuments"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        var subject = customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "PendingAction");
        // Uses the batch overload, so organization settings apply only when the collection spans
        // one subscription.
        return await formatWithCommonValuesAsync(subject, template, values, recipient, notificationCollection);
    }

    /// <summary>
    /// Digest of concluded documents, with one "view document" link per displayed document. An
    /// observer notification links to the observer view through the ticket provider; any other type
    /// links to the validation page under siteUri.
    /// </summary>
    public async Task<FormattedMailMessage> FormatConcludedDocumentsAsync(ParticipantNotificationCollectionDto notificationCollection, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        // Uses the full Collection rather than CollectionFlowActions, so observer notifications
        // are listed too.
        List<ParticipantNotificationDto> flowActions = notificationCollection.Collection;

        // Agrupando as ações para remover múltiplas ações de um mesmo documento
        IEnumerable<IGrouping<Guid, ParticipantNotificationDto>> groupedActions = flowActions.GroupBy(n => n.Doc.Id);

        // Limitar a quantidade de documentos no e-mail
        int maximumItemsQuantity = appGeneralConfig.Value.MaximumItemsInBatchNotifications;
        // The cap limits only the rows. The creator list below still covers every notification and
        // joins the names with a comma and a space.
        IEnumerable<IGrouping<Guid, ParticipantNotificationDto>> displayedGroupedActions = groupedActions.Take(maximumItemsQuantity);

        // Get the comma-separated list of participants
        // Garantindo que não existem nomes duplicados
        string submissionList = string.Join(", ", flowActions.Select(n => n.Doc.CreatedBy.Name).Distinct().ToList());
        int documentCount = notificationCollection.CountDocuments;
        string description = flowActions.First()?.Doc.Description;

        StringBuilder sb = new();

        string style = "style=\"text-align: center;\"";
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";
        if (groupedActions.Any())
        {
            if (!string.IsNullOrEmpty(description))
            {
                sb.Append(mailFormatter.BuildDescriptionHtml(description));
            }
            sb.Append($"<h3 {style}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Documents")}:</h3>");
            sb.Append(tableStart);
            foreach (IGrouping<Guid, ParticipantNotificationDto> group in displayedGroupedActions)
            {
                // The first notification of each group decides the link type for that document.
                ParticipantNotificationDto notification = group.First();
                Document doc = group.First().Doc;
                if (notification != null)
                {
                    sb.Append(rowStart);

                    Uri publicViewLink;
                    if (notification.Type == ParticipantNotificationType.Observer)
                    {
                        publicViewLink = await mailFormatter.GetPublicObserverUriAsync(doc, notification.ObserverId.Value, observerTicketProvider);
                    }
                    else
                    {
                        // Without a leading slash, validate/ resolves against the directory of
                        // SiteUrl, and the document key is concatenated after it.
                        publicViewLink = new Uri(siteUri, "validate/" + doc.Key);
                    }

                    // anchorStyle is inserted as a plain string here, so its {{ThemeLinkColor}}
                    // token stays in the markup just as in the other rows.
                    string publicView = $"<a href=\"{publicViewLink}\" {anchorStyle} class=\"public-action-link\"><strong {anchorStyle}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument")}</strong></a>";
                    sb.Append(formatTableRow(JamesFormatter.ToSafeHtml(doc.Name), publicView, true));
                    sb.Append(rowEnd);
                }
            }
            // Same rule as the pending-action digest: the ButtonViewAllDocuments text is added
            // only when this digest's own hide flag is off and the displayed count differs from
            // documentCount.
            sb.Append(tableEnd);
            // Make "View Documents" button hidden if the limit of documents is not reached
            if (!appGeneralConfig.Value.HideMultipleConcludedDocumentNotificationViewDocumentsButton && displayedGroupedActions.Count() != documentCount)
            {
                sb.Append(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ButtonViewAllDocuments"));
            }
        }

        string template = "MultipleInfo";
        // This flag is separate from the pending-action digest's, so the two digests show or hide
        // their button independently.
        if (appGeneralConfig.Value.HideMultipleConcludedDocumentNotificationViewDocumentsButton)
        {
            template = "MultipleInfoWithoutButton";
        }

        HtmlValue intro = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DocumentsConcludedIntroPlural"),
            documentCount, submissionList);

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(sb.ToString()),
            ["buttonLink"] = documentListUri,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocuments"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        var subject = customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "DocumentsCompleted");

        return await formatWithCommonValuesAsync(subject, template, values, recipient, notificationCollection);
    }

    /// <summary>
    /// Single-document approval request. It uses the layout of the signature request but always
    /// MultipleInfo, with no HSM link or QR code, and formats the subject with the document name.
    /// </summary>
    public async Task<FormattedMailMessage> FormatPendingApprovalNotificationAsync(Document doc, string ticket, string recipient)
    {
        Uri publicUri = mailFormatter.GetPublicApprovalUri(doc.Key, ticket);

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "PendingApprovalText"),
            doc.Name, doc.CreatedBy.Name);

        string description = !string.IsNullOrEmpty(doc.Description) ? mailFormatter.BuildDescriptionHtml(doc.Description) : string.Empty;

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(description),
            ["buttonLink"] = publicUri,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "PendingApproval"), doc.Name);
        return await formatWithCommonValuesAsync(subject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Tells a recipient that a signer finished. The button opens the document through an observer
    /// link, and the subject comes from the caller. SimpleInfo takes a text value instead of intro
    /// and content.
    /// </summary>
    public async Task<FormattedMailMessage> FormatSignatureCompletedNotificationAsync(string baseSubject, Document doc, User signer, Guid observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri link = await mailFormatter.GetPublicObserverUriAsync(doc, observerId, observerTicketProvider);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "SignatureCompletedText"),
            doc.Name, doc.CreatedBy.Name, signer.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Same shape as the signature-completed message, naming the approver in place of the signer.
    /// </summary>
    public async Task<FormattedMailMessage> FormatApprovalCompletedNotificationAsync(string baseSubject, Document doc, User approver, Guid observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri link = await mailFormatter.GetPublicObserverUriAsync(doc, observerId, observerTicketProvider);

        HtmlValue text = mailFormatter.FormatSafe(
         customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ApprovalCompletedText"),
         doc.Name, doc.CreatedBy.Name, approver.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Refusal notice. With an observer id the link is the public observer view; without one it is
    /// the private document page. The reason is rendered by BuildDescriptionHtml under the
    /// localized RefusalReason label.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentRefusalNotificationAsync(string baseSubject, Document doc, Agent rejector, string reason, Guid? observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri link;

        link = observerId.HasValue ?
            await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DocumentRefusalText"),
            doc.Name, doc.CreatedBy.Name, rejector.Name);

        string description = mailFormatter.BuildDescriptionHtml(reason, customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "RefusalReason"));

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(description),
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Cancellation notice, built like the refusal notice. Its intro names the agent who canceled
    /// rather than the creator, and the reason appears under the CancelReason label.
    /// </summary>
    public async Task<FormattedMailMessage> FormatCanceledDocumentAsync(string baseSubject, Document doc, Agent canceledBy, Guid? observerId, string reason, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri link;

        link = observerId.HasValue ?
            await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DocumentCanceledText"),
            doc.Name, canceledBy.Name);

        string description = mailFormatter.BuildDescriptionHtml(reason, customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "CancelReason"));

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = text,
            ["content"] = HtmlValue.BypassSecurityTrust(description),
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Expiry notice. The link is the observer view when an observer id is given, otherwise the
    /// private document page; the text names the document and its creator.
    /// </summary>
    public async Task<FormattedMailMessage> FormatExpiredDocumentNotificationAsync(string baseSubject, Document doc, Guid? observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri link;

        link = observerId.HasValue ?
            await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ExpiredDocumentText"),
            doc.Name, doc.CreatedBy.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Announces a new document version, and the text uses the old name passed by the caller rather
    /// than doc.Name. A recipient with an Observer gets the observer link built from that
    /// observer's id, and anyone else gets the private page. notificationUser.Name becomes the
    /// recipient name.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentVersionAddedNotificationAsync(string baseSubject, Document doc, string oldName, Agent uploader, NotificationUserObserverDto notificationUser, IObserverTicketProvider observerTicketProvider)
    {
        Uri link;

        link = notificationUser.Observer != null ?
            await mailFormatter.GetPublicObserverUriAsync(doc, notificationUser.Observer.Id, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DocumentVersionAddedText"),
            oldName, doc.CreatedBy.Name, uploader.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, notificationUser.Name, doc.SubscriptionId);
    }

    /// <summary>
    /// Builds a single cell with a linked, bold document name. When borderBottom is false, the
    /// border style is an empty string and only the padding remains.
    /// </summary>
    private string formatDocumentsLinkTableRow(string name, string link, bool borderBottom)
    {
        string borderAndBackgroundStyle = borderBottom ? "border-bottom: 1px solid #e1e2e3;" : "";
        string paddingStyle = "padding-top: 0.5em; padding-bottom: 0.5em;";
        return $"<td style=\"{borderAndBackgroundStyle} {paddingStyle}\"><a class=\"item-link\" href=\"{link}\" {anchorStyle}><strong {anchorStyle}>{name}</strong></a></td>";
    }

    /// <summary>
    /// Builds the cells of one row without the tr tags. A null side produces no cell, while an
    /// empty string still produces an empty cell, so callers choose between one and two columns.
    /// Both texts are inserted as given, so callers pass markup already prepared for HTML.
    /// </summary>
    private string formatTableRow(string textLeft, string textRight, bool borderBottom)
    {
        string borderAndBackgroundStyle = borderBottom ? "border-bottom: 1px solid #e1e2e3;" : "";
        string paddingStyle = "padding-top: 0.5em; padding-bottom: 0.5em;";
        string htmlLeft = textLeft == null ? "" : $"<td style=\"{borderAndBackgroundStyle} {paddingStyle}\">{textLeft}</td>";
        string htmlRight = textRight == null ? "" : $"<td style=\"text-align: Right; {borderAndBackgroundStyle} {paddingStyle}\">{textRight}</td>";
        return htmlLeft + htmlRight;
    }

    /// <summary>
    /// Wraps formatTableRow in a tr element, for rows built from plain lists.
    /// </summary>
    private void addTableRow(StringBuilder sb, string textLeft, string textRight, bool borderBottom)
    {
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";
        sb.Append(rowStart);
        sb.Append(formatTableRow(textLeft, textRight, borderBottom));
        sb.Append(rowEnd);
    }

    /// <summary>
    /// Renders one flow action as row cells. Individual signers and approvers show their name and
    /// masked identifier beside a role label, and rules list every member name separated by line
    /// breaks. Any other FlowAction subtype throws NotSupportedException, so a new subtype needs
    /// its own case here before it can appear in an edited-flow e-mail.
    /// </summary>
    private string formatFlowAction(FlowAction action, bool borderBottom)
    {
        switch (action)
        {
            case Entities.Signer actionSigner:
                {
                    // The identifier handler is chosen by the action's identifier type, and
                    // maskPrivate: true requests the masked form of the user's identifier.
                    IIdentifierHandler identifierHandler = identifierHandlerProvider.GetHandlerOfType(action.IdentifierType);
                    return formatTableRow(
                        $"{JamesFormatter.ToSafeHtml(actionSigner.User.Name)}<br/>{JamesFormatter.ToSafeHtml(identifierHandler.IdentifierOrEmail(actionSigner.User, maskPrivate: true).identifier)}",
                        customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Signer"), borderBottom);
                }
            case Approver actionApprover:
                {
                    IIdentifierHandler identifierHandler = identifierHandlerProvider.GetHandlerOfType(action.IdentifierType);
                    return formatTableRow(
                        $"{JamesFormatter.ToSafeHtml(actionApprover.User.Name)}<br/>{JamesFormatter.ToSafeHtml(identifierHandler.IdentifierOrEmail(actionApprover.User, maskPrivate: true).identifier)}",
                        customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Approver"), borderBottom);
                }
            case SignRule actionSignRule:
                {
                    string users = string.Join("<br/>", actionSignRule.SignRuleUsers.Select(sru => JamesFormatter.ToSafeHtml(sru.User.Name)));
                    return formatTableRow(users, customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "signRule"), borderBottom);
                }
            case ApproverRule actionApproverRule:
                {
                    string users = string.Join("<br/>", actionApproverRule.ApproverRuleUsers.Select(aru => JamesFormatter.ToSafeHtml(aru.User.Name)));
                    return formatTableRow(users, customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "approverRule"), borderBottom);
                }
            default:
                throw new NotSupportedException($"Unsupported type: {action.GetType()}");
        }
    }

    /// <summary>
    /// Describes a flow edit in up to four sections: added actions, deleted actions, added
    /// observers and deleted observers. Each section is written only when its list has entries, so
    /// all four lists must be non-null. Every table gives a bottom border to all rows but the last,
    /// and the button opens the observer view for the given observer.
    /// </summary>
    public async Task<FormattedMailMessage> FormatEditedFlowAsync(string baseSubject, Document doc, Guid observerId, DocumentEventFlowEditedDetails editedDetails, Agent currentUser, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        List<FlowAction> addedActions = editedDetails.AddedActions;
        List<FlowAction> deletedActions = editedDetails.DeletedActions;
        List<Observer> addedObservers = editedDetails.AddedObservers;
        List<Observer> deletedObservers = editedDetails.DeletedObservers;

        StringBuilder sb = new();
        string style = "style=\"text-align: center;\"";
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";
        if (addedActions.Any())
        {
            sb.Append($"<h3 {style}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "AddedActions")}:</h3>");
            sb.Append(tableStart);
            // With three added actions, for example, indices 0 and 1 get borders and index 2 does
            // not.
            for (int index = 0; index < addedActions.Count; index++)
            {
                sb.Append(rowStart);
                sb.Append(formatFlowAction(addedActions[index], index != addedActions.Count - 1));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        if (deletedActions.Any())
        {
            sb.Append($"<h3 {style}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DeletedActions")}:</h3>");
            sb.Append(tableStart);
            for (int index = 0; index < deletedActions.Count; index++)
            {
                sb.Append(rowStart);
                sb.Append(formatFlowAction(deletedActions[index], index != deletedActions.Count - 1));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        if (addedObservers.Any())
        {
            sb.Append($"<h3 {style}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "AddedObservers")}:</h3>");
            sb.Append(tableStart);
            for (int index = 0; index < addedObservers.Count; index++)
            {
                sb.Append(rowStart);
                User addedObserverUser = addedObservers[index].User;
                // The handler follows the user's default identifier type. A user without a default
                // identifier passes a null type to GetHandlerOfType.
                IdentifierTypes? defaultIdentifierType = addedObserverUser.GetDefaultIdentifier()?.Type;
                IIdentifierHandler identifierHandler = identifierHandlerProvider.GetHandlerOfType(defaultIdentifierType);
                sb.Append(formatTableRow(JamesFormatter.ToSafeHtml(addedObservers[index].User.Name),
                    JamesFormatter.ToSafeHtml(identifierHandler.IdentifierOrEmail(addedObserverUser, maskPrivate: true).identifier), index != addedObservers.Count - 1));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        if (deletedObservers.Any())
        {
            sb.Append($"<h3 {style}>{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DeletedObservers")}:</h3>");
            sb.Append(tableStart);
            for (int index = 0; index < deletedObservers.Count; index++)
            {
                sb.Append(rowStart);
                User deletedObserverUser = deletedObservers[index].User;
                IdentifierTypes? defaultIdentifierType = deletedObserverUser.GetDefaultIdentifier()?.Type;
                IIdentifierHandler identifierHandler = identifierHandlerProvider.GetHandlerOfType(defaultIdentifierType);
                sb.Append(formatTableRow(JamesFormatter.ToSafeHtml(deletedObservers[index].User.Name),
                    JamesFormatter.ToSafeHtml(identifierHandler.IdentifierOrEmail(deletedObserverUser, maskPrivate: true).identifier), index != deletedObservers.Count - 1));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        Uri link = await mailFormatter.GetPublicObserverUriAsync(doc, observerId, observerTicketProvider);

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "EditedFlowIntro"), doc.Name, currentUser.Name),
            ["content"] = HtmlValue.BypassSecurityTrust(sb.ToString()),
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Completion notice. Observers get the public observer link, and others get the validation
    /// page under siteUri, the same fallback as the concluded digest.
    /// </summary>
    public async Task<FormattedMailMessage> FormatSignatureConcludedDocumentAsync(Document doc, Guid? observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri link;

        link = observerId.HasValue ?
             await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
             new Uri(siteUri, "validate/" + doc.Key);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "SignatureConcludedText"),
            doc.Name, doc.CreatedBy.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "DocumentCompleted"), doc.Name);

        return await formatWithCommonValuesAsync(subject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Issues the observer ticket here and builds the link with the synchronous
    /// GetPublicObserverUri, rather than the async helper used by the other observer messages.
    /// </summary>
    public async Task<FormattedMailMessage> FormatAddedObserverAsync(Document doc, Guid observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        string ticket = await observerTicketProvider.IssueObserverEmailTicketAsync(doc.Id, observerId);
        Uri link = mailFormatter.GetPublicObserverUri(doc.Key, ticket);

        HtmlValue text = mailFormatter.FormatSafe(
           customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "AddedObserverText"),
           doc.Name, doc.CreatedBy.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        var subject = customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "AddedAsObserver");

        return await formatWithCommonValuesAsync(subject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Deletion notice with no button values, using SimpleInfoWithoutButton. Its subject is read
    /// from NotificationSubjects rather than MailSubjects.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDeletedDocumentAsync(Document doc, string recipientName)
    {
        HtmlValue text = mailFormatter.FormatSafe(
         customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DeletedDocumentText"),
         doc.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.NotificationSubjects, "DocumentDeleted"), doc.Name);

        return await formatWithCommonValuesAsync(subject, "SimpleInfoWithoutButton", values, recipientName, doc.SubscriptionId);
    }

    /// <summary>
    /// Completion message for a fast signature; the link is the validation URI with the document
    /// key appended. The first flow action must be a Signer, because the as cast gives null
    /// otherwise and signer.User is read below.
    /// </summary>
    public async Task<FormattedMailMessage> FormatCompletedFastSignatureAsync(Document doc)
    {
        Uri link = validationLinkUri.AppendPath(doc.Key);
        Entities.Signer signer = doc.FlowActions.FirstOrDefault() as Entities.Signer;
        // The comparison is strict, so a file exactly at the limit counts as too large. For
        // example, a size equal to EmailAttachmentSizeLimit gives false, and the third text
        // argument becomes an empty string.
        bool includeAttachment = doc.FileSize < appGeneralConfig.Value.EmailAttachmentSizeLimit;

        HtmlValue text = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "CompletedFastSignatureText"),
           doc.Name, signer.User.Name, includeAttachment ? " e está disponível no anexo" : "");

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "DocumentCompleted"), doc.Name);

        // No recipient name is given, so the default null is passed on.
        return await formatWithCommonValuesAsync(subject, "SimpleInfo", values, subscriptionId: doc.SubscriptionId);
    }

    /// <summary>
    /// Welcome message. A non-empty setPasswordUrl points the button there with SetPassword text;
    /// otherwise it goes to siteUri with Start. A non-empty subscription name switches the reason
    /// and tips to the organization-invite wording.
    /// </summary>
    public async Task<FormattedMailMessage> FormatWelcomeAsync(User user, string setPasswordUrl, string subscriptionName, Guid? subscriptionId)
    {
        // The path is root-relative, so it resolves from the host of SiteUrl regardless of
        // SiteUrl's own path.
        Uri mailFeatures = new(siteUri, "/theme-assets/mail-features");
        bool needsSetPassword = !string.IsNullOrEmpty(setPasswordUrl);
        bool joiningSubscription = !string.IsNullOrEmpty(subscriptionName);

        var values = new Dictionary<string, HtmlValue>
        {
            ["hello"] = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "HelloUser"), user.Name),
            ["welcomeTo"] = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "WelcomeTo"), generalConfig.Value.SiteName),
            ["welcomeReason"] = joiningSubscription
                ? mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "JoinOrganizationInvite"), subscriptionName)
                : customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ParticipatedDocumentConcluded"),
            ["tipsIntro"] = joiningSubscription ? customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "FirstAccess") : customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "FirstDocument"),
            ["signTip"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "SignIsEasy"),
            ["nextStep"] = needsSetPassword ? customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "TryCompleteRegistration") : customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "TryNow"),
            ["buttonLink"] = needsSetPassword ? setPasswordUrl : siteUri,
            ["buttonMessage"] = needsSetPassword ? customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "SetPassword") : customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Start"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
            ["MailFeatures"] = mailFeatures
        };

        // The subject template is read from MailTranslations here, not from MailSubjects.
        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "WelcomeUser"), user.Name);
        return await formatWithCommonValuesAsync(subject, "Welcome", values, subscriptionId: subscriptionId);
    }

    /// <summary>
    /// The overloads for entity tags and JSON tags produce the same text.
    /// </summary>
    private static string formatTags(List<DocumentTag> tags)
    {
        return tags.Select(t => formatTag(t.Label, t.Value)).ToCommaSeparatedString();
    }

    private static string formatTags(List<DocumentTagJson> tags)
    {
        return tags.Select(t => formatTag(t.Label, t.Value)).ToCommaSeparatedString();
    }

    /// <summary>
    /// A tag without a label renders as its bare value, and a labelled one as (label,value). For
    /// example, label Dept and value HR give (Dept,HR), while an empty label with value X gives X.
    /// </summary>
    private static string formatTag(string label, string value)
    {
        if (string.IsNullOrEmpty(label)) return value;
        return $"({label},{value})";
    }

    /// <summary>
    /// Lists each changed document property as a label and value row. Names, description and tags
    /// go through JamesFormatter.ToSafeHtml, while the expiration date is inserted as formatted. If
    /// nothing changed, the table is empty.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentInformationUpdatedAsync(Document doc, Agent agent, string recipient, DocumentEventInformationEditedDetailsJson details)
    {
        HtmlValue intro = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DocumentInfoUpdatedText"), doc.Name, agent.Name);
        List<(string left, string right)> rows = [];

        // The name row fills the localized InfoFromTo pattern with the previous and current names.
        if (details.HasChangedName)
            rows.Add((customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "InfoName"), string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "InfoFromTo"), JamesFormatter.ToSafeHtml(details.PreviousName), JamesFormatter.ToSafeHtml(details.CurrentName))));
        if (details.HasChangedDescription)
        {
            // A cleared description is shown as the localized InfoRemoved text.
            string description = !string.IsNullOrEmpty(details.CurrentDescription) ? details.CurrentDescription : customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "InfoRemoved");
            rows.Add((customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "InfoDescription"), JamesFormatter.ToSafeHtml(description)));
        }
        if (details.HasChangedTags)
        {
            // Current tags are read from the document itself, not from the event details.
            string tags = formatTags(doc.DocumentTags);
            rows.Add((customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "InfoCurrentTags"), JamesFormatter.ToSafeHtml(tags)));
        }
        // Deleted tags are listed whenever the details carry any, independent of HasChangedTags.
        if (details.DeletedTags != null && details.DeletedTags.Any())
        {
            string tags = formatTags(details.DeletedTags);
            rows.Add((customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "InfoDeletedTags"), JamesFormatter.ToSafeHtml(tags)));
        }
        if (details.HasChangedExpirationDate)
        {
            // The value defaults to InfoRemoved and is replaced by the short date pattern d when
            // the document still has an expiration date.
            string expirationDate = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "InfoRemoved");
            if (doc.ExpirationDate.HasValue)
                expirationDate = dateFormatter.FormatDate(doc.ExpirationDate.Value, "d");
            rows.Add((customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "InfoExpirationDate"), expirationDate));
        }

        StringBuilder sb = new();
        sb.Append(tableStart);
        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // All rows but the last get a bottom border; with three rows, i = 0 and 1 get borders
            // and i = 2 does not.
            addTableRow(sb, row.left, row.right, borderBottom: i + 1 < rows.Count);
        }
        sb.Append(tableEnd);

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(sb.ToString()),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "DocumentInformationUpdated"), doc.Name);
        return await formatWithCommonValuesAsync(subject, "MultipleInfoWithoutButton", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Lists added attachments one per row with an empty right cell, and the button opens the
    /// private document page. Here the recipient name itself goes through
    /// JamesFormatter.ToSafeHtml, unlike most other methods.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentAttachmentsAddedNotificationAsync(
        string baseSubject, Document doc, Agent agent, NotificationUserDto notificationUser, List<Attachment> attachments)
    {
        Uri link = mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DocumentAttachmentsAddedText"),
            agent.Name, doc.Name);

        StringBuilder sb = new();
        sb.Append(tableStart);
        for (int index = 0; index < attachments.Count; index++)
        {
            Attachment attachment = attachments[index];
            addTableRow(sb, JamesFormatter.ToSafeHtml(attachment.Name), string.Empty, borderBottom: index + 1 < attachments.Count);
        }
        sb.Append(tableEnd);

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(sb.ToString()),
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, JamesFormatter.ToSafeHtml(notificationUser.Name), doc.SubscriptionId);
    }

    /// <summary>
    /// Notice that one attachment was removed; the text names the attachment, the document and the
    /// agent, and the button opens the private page.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentAttachmentDeletedNotificationAsync(string baseSubject, Document doc, Agent agent, NotificationUserDto notificationUser, Attachment attachment)
    {
        Uri link = mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DocumentAttachmentDeletedText"),
            attachment.Name, doc.Name, agent.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ViewDocument"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, JamesFormatter.ToSafeHtml(notificationUser.Name), doc.SubscriptionId);
    }

    /// <summary>
    /// A null location becomes an empty relative path, so the button points at siteUri itself.
    /// </summary>
    public async Task<FormattedMailMessage> FormatReportAvailableNotificationAsync(string location, string userName, Guid? subscriptionId)
    {
        Uri link = new(siteUri, location ?? "");
        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "SubjectReportAvailable");
        HtmlValue text = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ReportAvailable"));

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["buttonLink"] = link,
            ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DownloadReport"),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };
        return await formatWithCommonValuesAsync(subject, "SimpleInfo", values, userName, subscriptionId);
    }

    /// <summary>
    /// Report failure notice with no button, using the SimpleInfoWithoutButton template.
    /// </summary>
    public async Task<FormattedMailMessage> FormatReportErrorNotificationAsync(string userName, Guid? subscriptionId)
    {
        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "SubjectReportError");
        HtmlValue text = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ReportError"));

        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = text,
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };
        return await formatWithCommonValuesAsync(subject, "SimpleInfoWithoutButton", values, userName, subscriptionId);
    }

    /// <summary>
    /// The code appears twice: in the subject through string.Format, and in the body text next to
    /// the document name.
    /// </summary>
    public async Task<FormattedMailMessage> FormatEmailAuthenticationCodeAsync(string documentName, string code, string recipient, Guid? subscriptionId)
    {
        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "SubjectAuthenticationCode"), code);
        var values = new Dictionary<string, HtmlValue>
        {
            ["text"] = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "AuthenticationCode"), documentName, code),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };
        return await formatWithCommonValuesAsync(subject, "SimpleInfoWithoutButton", values, recipient, subscriptionId);
    }

    /// <summary>
    /// Digest of deleted documents, with no links and no button. The cap is applied before creator
    /// names are collected, so the intro names only creators of displayed documents, while
    /// documentCount still covers the whole collection.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDeletedDocumentsAsync(ParticipantNotificationCollectionDto notificationCollection, string recipient)
    {
        List<IGrouping<Guid, ParticipantNotificationDto>> groupedNotifications = notificationCollection.CollectionFlowActions
            .GroupBy(notification => notification.Doc.Id)
            .Take(appGeneralConfig.Value.MaximumItemsInBatchNotifications)
            .ToList();
        string submissionList = string.Join(",", groupedNotifications.SelectMany(g => g)
            .Select(notification => notification.Doc.CreatedBy.Name).Distinct());
        int documentCount = notificationCollection.CountDocuments;

        StringBuilder sb = new();
        if (groupedNotifications.Count != 0)
        {
            sb.Append($"<h3 style=\"text-align: center;\">{customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "Documents")}:</h3>");
            sb.Append(tableStart);
            foreach (IGrouping<Guid, ParticipantNotificationDto> documentNotification in groupedNotifications)
            {
                sb.Append("<tr style=\"padding:0;vertical-align:top;\">");
                // Every row gets a bottom border, including the last, and an empty right cell.
                sb.Append(formatTableRow(JamesFormatter.ToSafeHtml(documentNotification.First().Doc.Name), "", true));
                sb.Append("</tr>");
            }
            sb.Append(tableEnd);
        }

        HtmlValue intro = mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "DocumentsDeletedIntroPlural"),
            documentCount, submissionList);

        var values = new Dictionary<string, HtmlValue>
        {
            ["intro"] = intro,
            ["content"] = HtmlValue.BypassSecurityTrust(sb.ToString()),
            ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailTranslations, "ContactMessage"),
        };

        var subject = customLocalizerService.GetOrDefault(CustomLocalizers.MailSubjects, "DocumentsDeleted");

        return await formatWithCommonValuesAsync(subject, "MultipleInfoWithoutButton", values, recipient, notificationCollection);
    }
}
