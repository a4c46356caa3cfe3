/*
 * Builds the subject, template name and HTML field values for each notification email of the
 * signer site, then passes them to MailFormatter together with the organization mail settings of
 * the document's subscription. Each public Format method resolves localized texts and builds
 * links. Some of those links issue tickets while they are built. Each method then assembles
 * content markup with a StringBuilder and the shared table helpers, and finishes in
 * formatWithCommonValuesAsync. That helper reads per-subscription mail settings from an instance
 * cache, which LoadMailSettingsAsync can fill in one query before a batch of mails, so later calls
 * for those subscriptions skip the repository.
 */
using System.Text;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Holds URIs that are computed once in the constructor, plus the mail settings cache. The cache is
/// the only state that changes after construction.
/// </summary>
public class SignerMailFormatter
{
    /// <summary>
    /// Every derived URI is built here. A SiteUrl that is not an absolute URI therefore makes
    /// construction throw, because new Uri on a relative string throws UriFormatException.
    /// </summary>
    public SignerMailFormatter(
        MailFormatter mailFormatter,
        CustomLocalizerService customLocalizerService,
        IOptions<HsmConfig> hsmConfig,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IOptions<GeneralConfig> generalConfig,
        IdentifierHandlerProvider identifierHandlerProvider,
        JsonService jsonService,
        SettingRepository settingRepository,
        SignerDateFormatter dateFormatter,
        SocialNameFormatter socialNameFormatter
        )
    {
        this.socialNameFormatter = socialNameFormatter;
        // Base for every relative link built later in this class: the private pages, the validate
        // links, the report link and the welcome image.
        siteUri = new Uri(generalConfig.Value.SiteUrl);
        validationLinkUri = appGeneralConfig.Value.GetDocumentValidationUri(generalConfig.Value);
        // The leading slash makes these paths resolve from the host root and ignore any path in
        // SiteUrl. With a SiteUrl path of /app/, documentListUri is /private/documents on the same
        // host, not /app/private/documents.
        documentListUri = new Uri(siteUri, "/private/documents");
        privateAreaUri = new Uri(siteUri, "/private/");
        // This is the target of the batch button in FormatPendingActionNotificationAsync, which
        // adds a ticket query parameter to it for each mail.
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
    /// Shared list-table wrapper. Callers append tableStart, then rows, then tableEnd, so every
    /// append of tableStart needs a matching tableEnd.
    /// </summary>
    private const string tableStart = "<table style=\"border-collapse:collapse;border-spacing:0;display:table;padding:0;text-align:left;vertical-align:top;width:100%;\"><tbody>";
    private const string tableEnd = "</tbody></table>";
    /// <summary>
    /// This is a plain const, not an interpolated string, so the doubled braces are literal and the
    /// output carries {{ThemeLinkColor}} exactly as written. It is placed both on anchors and on
    /// the strong tags inside them.
    /// </summary>
    private const string anchorStyle = "style=\"text-decoration: none; font-weight:400; color: #{{ThemeLinkColor}};\"";
    private readonly MailFormatter mailFormatter;
    private readonly CustomLocalizerService customLocalizerService;
    private readonly IOptions<HsmConfig> hsmConfig;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    private readonly JsonService jsonService;
    private readonly SettingRepository settingRepository;
    private readonly Uri documentListUri;
    private readonly Uri privateAreaUri;
    private readonly Uri siteUri;
    private readonly Uri validationLinkUri;
    private readonly Uri publicBatchSignUri;
    private readonly SignerDateFormatter dateFormatter;
    private readonly SocialNameFormatter socialNameFormatter;
    /// <summary>
    /// Maps a subscription id to its parsed mail settings. A null value is stored on purpose for
    /// subscriptions that have no usable setting, so they are not queried again for the life of
    /// this instance.
    /// </summary>
    private readonly Dictionary<Guid, OrganizationMailSettingsModel?> organizationsMailSettingsCache = new();

    /// <summary>
    /// Preloads settings for many subscriptions with one repository query, so
    /// formatWithCommonValuesAsync later finds them in the cache instead of querying one
    /// subscription at a time.
    /// </summary>
    public async Task LoadMailSettingsAsync(IEnumerable<Guid> subscriptionIds)
    {
        // Distinct plus the ContainsKey filter keep the Add calls below from throwing on duplicate
        // keys. For input [A, A, B] with A already cached, only B is queried.
        List<Guid> subscriptionIdsToCache = subscriptionIds.Distinct().Where(s => !organizationsMailSettingsCache.ContainsKey(s)).ToList();
        // When every id is already cached, no repository call is made at all.
        if (subscriptionIdsToCache.Count > 0)
        {
            List<Setting> organizationMailSettingsList = await settingRepository.SelectByKeySubscriptionIdsAsync(
                Settings.MailSettingsJsonStorageId.Key,
                subscriptionIdsToCache);

            // Rows are keyed by SubscriptionId, which must be set on every returned row because
            // .Value is read.
            Dictionary<Guid, Setting> organizationMailSettings = organizationMailSettingsList.ToSafeDictionary(oms => oms.SubscriptionId!.Value);

            foreach (var subscriptionId in subscriptionIdsToCache)
            {
                // A subscription with no row, or with an empty Value, is cached as null. Mails for
                // it then get no organization settings, and it is not queried again.
                if (organizationMailSettings.TryGetValue(subscriptionId, out var setting) && !string.IsNullOrEmpty(setting.Value))
                {
                    organizationsMailSettingsCache.Add(subscriptionId, await jsonService.GetMailSettingsModelAsync(organizationMailSettings[subscriptionId].Value));
                }
                else
                {
                    organizationsMailSettingsCache.Add(subscriptionId, null);
                }
            }
        }
    }

    /// <summary>
    /// Returns the cached entry, including a cached null. On a miss it queries that single
    /// subscription and caches the result, which is null when the setting is missing or empty.
    /// </summary>
    private async Task<OrganizationMailSettingsModel?> getOrAddMailSettingsAsync(Guid subscriptionId)
    {
        if (organizationsMailSettingsCache.ContainsKey(subscriptionId))
        {
            return organizationsMailSettingsCache[subscriptionId];
        }

        Setting? organizationMailSettings = await settingRepository.SelectByKeyAsync(Settings.MailSettingsJsonStorageId.Key, subscriptionId: subscriptionId);
        // The null-conditional on Value plus IsNullOrEmpty covers both a missing row and an empty
        // JSON value before any parsing is attempted.
        var result = string.IsNullOrEmpty(organizationMailSettings?.Value) ? null : await jsonService.GetMailSettingsModelAsync(organizationMailSettings.Value);
        organizationsMailSettingsCache.Add(subscriptionId, result);

        return result;
    }

    /// <summary>
    /// Without a subscription id no settings are looked up and MailFormatter receives null
    /// settings. recipientName is passed through unchanged and may be null.
    /// </summary>
    private async Task<FormattedMailMessage> formatWithCommonValuesAsync(
        string subject,
        string templateName,
        Dictionary<string, HtmlValue> values,
        string? recipientName = null,
        Guid? subscriptionId = null)
    {
        // Only subscriptionId.Value is used, so the cache keys are plain Guids.
        var organizationMailSettings = subscriptionId == null ? null : await getOrAddMailSettingsAsync(subscriptionId.Value);
        return mailFormatter.FormatMailWithOrganizationSettings(subject, templateName, values, recipientName, organizationMailSettings);
    }

    /// <summary>
    /// Overload for batch mails that derives the subscription from the notification collection.
    /// </summary>
    private async Task<FormattedMailMessage> formatWithCommonValuesAsync(
        string subject,
        string templateName,
        Dictionary<string, HtmlValue> values,
        string? recipientName,
        ParticipantNotificationCollectionDto notificationCollection)
    {
        // Mails that span several subscriptions get no organization settings. Otherwise the
        // subscription of the first item in Collection is used, so Collection must be non-empty
        // when HasMultipleSubscriptions is false.
        Guid? subscriptionId = notificationCollection.HasMultipleSubscriptions ? null : notificationCollection.Collection.First().Doc.SubscriptionId;
        return await formatWithCommonValuesAsync(subject, templateName, values, recipientName, subscriptionId);
    }

    /// <summary>
    /// Builds the mail that asks one recipient to sign one document. The main button opens the
    /// public signature page for the given ticket, with the culture from language appended.
    /// </summary>
    public async Task<FormattedMailMessage> FormatPendingSignatureNotificationAsync(Document doc, string ticket, string recipient, NotificationLanguage? language)
    {
        var publicSignatureUri = mailFormatter.AppendCulture(mailFormatter.GetPublicSignatureUri(doc.Key, ticket), language);

        // The subject and intro are localized format strings. The document name fills the first
        // placeholder, and in the intro the creator's display name fills the second.
        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "PendingSignature"), doc.Name);

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "PendingSignatureText"),
            doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy));

        // Description markup is included only when the document has a description. Otherwise the
        // content is an empty string.
        string? contentText = !string.IsNullOrEmpty(doc.Description) ?
            mailFormatter.BuildDescriptionHtml(doc.Description, "") : string.Empty;

        // The template starts as MultipleInfo and may be replaced by one of the two branches
        // below.
        string templateName = "MultipleInfo";

        var fields = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            { "content", HtmlValue.BypassSecurityTrust(contentText) },
            { "buttonLink", publicSignatureUri },
            { "buttonMessage" ,  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            { "contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        // With HSM enabled, a second link to the private signing page is added, and the template
        // switches to the variant that renders extraLink and extraLinkMessage.
        if (hsmConfig.Value != null && hsmConfig.Value.Enabled)
        {
            // Adicionar link adicional para realizar a assinatura digital com o Hsm
            var cloudhubDigitalSignUri = mailFormatter.AppendCulture(mailFormatter.BuildPrivateSignUri(doc), language);
            fields.Add("extraLink", cloudhubDigitalSignUri);
            fields.Add("extraLinkMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ExtraLinkMessage"));
            templateName = "MultipleInfoWithLink";
        }

        // The QR branch requires HSM to be disabled, so the two template switches never both
        // apply. With HSM on and the QR flag on, the mail uses MultipleInfoWithLink and carries no
        // QR code.
        if (appGeneralConfig.Value.IncludeQrCodeInEmailNotifications && !hsmConfig.Value!.Enabled)
        {
            // Adicionar o QR Code da assinatura presencial
            string imageBase64 = DocumentService.GetPublicSignatureQRCodeImageBase64(doc.Key, ticket, new Uri(generalConfig.Value.SiteUrl));
            // The QR image is produced from the document key, the same ticket and the site URL,
            // and GetBase64ImageString turns the base64 data into the qrCode field.
            fields.Add("qrCode", mailFormatter.GetBase64ImageString(imageBase64));
            fields.Add("qrCodeLabel", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "SignWithQrCode"));
            templateName = "MultipleInfoWithQrCode";
        }

        // The recipient display name and the document's subscription go to the common formatter,
        // which adds the organization settings.
        return await formatWithCommonValuesAsync(subject, templateName, fields, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Builds the mail for a centralized operator of one document. The content lists every given
    /// participant with a status icon and, for participants still waiting, the step they wait on.
    /// </summary>
    public async Task<FormattedMailMessage> FormatCentralizedOperatorNotificationAsync(
        Document doc,
        string ticket,
        IReadOnlyCollection<DocumentParticipant> participants,
        string recipient,
        NotificationLanguage? language)
    {
        // The button opens the centralized signature page for this document and ticket, not the
        // regular public signature page.
        var publicCentralizedUri = mailFormatter.AppendCulture(mailFormatter.GetCentralizedSignatureUri(doc.Key, ticket), language);

        string subject = string.Format(
            customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "CentralizedOperatorSubject"),
            doc.Name);

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CentralizedOperatorText"),
            doc.Name,
            socialNameFormatter.GetDisplayName(doc.CreatedBy));

        // Content order is: optional description, localized participants heading, then a centered
        // table with one row per participant.
        StringBuilder contentBuilder = new();

        if (!string.IsNullOrEmpty(doc.Description))
        {
            contentBuilder.Append(mailFormatter.BuildDescriptionHtml(doc.Description, ""));
        }

        contentBuilder.Append($"<h3 style=\"text-align: center;\">{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CentralizedOperatorParticipants")}:</h3>");

        contentBuilder.Append("<table role=\"presentation\" align=\"center\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"margin: 0 auto;\">");
        // Rows follow the order of participants. Each display name goes through ToSafeHtml before
        // it is placed in the cell.
        foreach (DocumentParticipant participant in participants)
        {
            contentBuilder.Append(
                $"<tr><td width=\"28\" valign=\"middle\" style=\"padding: 5px 10px 5px 0; text-align: center;\">{getCentralizedStatusIcon(participant.Status)}</td><td valign=\"middle\" style=\"padding: 5px 0; text-align: left; font-size: 16px;\">{socialNameFormatter.GetDisplayName(participant.User).ToSafeHtml()}{getCentralizedWaitingNote(doc, participant)}</td></tr>");
        }
        contentBuilder.Append("</table>");

        var fields = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            { "content", HtmlValue.BypassSecurityTrust(contentBuilder.ToString()) },
            { "buttonLink", publicCentralizedUri },
            { "buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CentralizedLinkButton")},
            { "contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        // This always uses the MultipleInfo template, with no HSM or QR variants.
        return await formatWithCommonValuesAsync(subject, "MultipleInfo", fields, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Group variant that covers several documents. The button opens the centralized group page for
    /// the ticket, and the content is grouped by participant user, each user with a table of their
    /// documents.
    /// </summary>
    public async Task<FormattedMailMessage> FormatCentralizedOperatorGroupNotificationAsync(
        DocumentGroup group,
        Agent creator,
        string ticket,
        IReadOnlyList<(Document Document, DocumentParticipant Participant)> participants,
        string recipient,
        NotificationLanguage? language)
    {
        // Only the ticket is passed for the group link. No document key is involved.
        var publicCentralizedUri = mailFormatter.AppendCulture(mailFormatter.GetCentralizedGroupSignatureUri(ticket), language);

        // The count shown in the subject and intro is of distinct Document values, so a document
        // with several participants counts once. For example, pairs (D1,P1), (D1,P2), (D2,P1) give
        // 2.
        List<Document> distinctDocuments = participants.Select(p => p.Document).Distinct().ToList();

        string subject = string.Format(
            customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "CentralizedOperatorGroupSubject"),
            distinctDocuments.Count);

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CentralizedOperatorGroupText"),
            distinctDocuments.Count,
            socialNameFormatter.GetDisplayName(creator));

        StringBuilder contentBuilder = new();

        // The description comes from the group, not from any single document.
        if (!string.IsNullOrEmpty(group.Description))
        {
            contentBuilder.Append(mailFormatter.BuildDescriptionHtml(group.Description, ""));
        }

        contentBuilder.Append($"<h3 style=\"text-align: center;\">{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CentralizedOperatorParticipants")}:</h3>");

        // GroupBy keeps the order in which each user id first appears, and each group keeps its
        // pairs in input order. The bold heading uses the user of the group's first pair.
        var byParticipant = participants.GroupBy(p => p.Participant.User.Id) ;
        foreach (var userGroup in byParticipant)
        {
            contentBuilder.Append($"<p style=\"margin: 16px 0 4px 0; font-size: 16px;\"><strong>{socialNameFormatter.GetDisplayName(userGroup.First().Participant.User).ToSafeHtml()}</strong></p>");

            contentBuilder.Append("<table role=\"presentation\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"margin: 0 0 8px 0;\">");
            foreach (var (doc, participant) in userGroup)
            {
                // Inside a user's table each row names a document, with that participant's status
                // icon and waiting note for that document.
                contentBuilder.Append(
                    $"<tr><td width=\"28\" valign=\"middle\" style=\"padding: 5px 10px 5px 0; text-align: center;\">{getCentralizedStatusIcon(participant.Status)}</td><td valign=\"middle\" style=\"padding: 5px 0; text-align: left; font-size: 16px;\">{doc.Name.ToSafeHtml()}{getCentralizedWaitingNote(doc, participant)}</td></tr>");
            }
            contentBuilder.Append("</table>");
        }

        var fields = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            { "content", HtmlValue.BypassSecurityTrust(contentBuilder.ToString()) },
            { "buttonLink", publicCentralizedUri },
            { "buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CentralizedLinkButton")},
            { "contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        // The subscription for organization settings is taken from the group.
        return await formatWithCommonValuesAsync(subject, "MultipleInfo", fields, recipient, group.SubscriptionId);
    }

    /// <summary>
    /// Maps a participant status to a small coloured circle that holds a symbol. Completed, Refused
    /// and Pending each have their own look. Every other status, including Created, falls through
    /// to the grey ellipsis.
    /// </summary>
    private static string getCentralizedStatusIcon(ActionStatus status)
    {
        var (symbol, color) = status switch
        {
            ActionStatus.Completed => ("&#10003;", "#1e8e3e"),
            ActionStatus.Refused => ("&#10005;", "#e90934"),
            ActionStatus.Pending => ("!", "#ff6600"),
            _ => ("&hellip;", "#9e9e9e")
        };

        // The symbol is an HTML entity or a character, and it is inserted as markup. All sizing
        // and colour are inline on the span.
        return $"<span style=\"display: inline-block; width: 18px; height: 18px; line-height: 18px; border-radius: 9px; text-align: center; font-size: 12px; font-weight: bold; color: #ffffff; background-color: {color};\">{symbol}</span>";
    }

    /// <summary>
    /// Returns a note only for participants whose status is Created. Every other status gets an
    /// empty string, so its row shows just the name.
    /// </summary>
    private string getCentralizedWaitingNote(Document doc, DocumentParticipant participant)
    {
        if (participant.Status != ActionStatus.Created)
        {
            return string.Empty;
        }

        int step = participant.FlowAction.Step;
        // previousStep is the highest step lower than the participant's step across all of the
        // document's flow actions, or step - 1 when none is lower. Steps 1, 1, 3 with a
        // participant on step 3 give 1; a participant on step 1 gives 0.
        int previousStep = doc.FlowActions.Where(a => a.Step < step).Select(a => a.Step).DefaultIfEmpty(step - 1).Max();
        // The number fills the localized CentralizedStatusWaiting text. The result goes through
        // ToSafeHtml before it is wrapped in the small grey span, which starts with a space to
        // separate it from the name.
        string note = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CentralizedStatusWaiting"), previousStep);

        return " <span style=\"font-size: 12px; color: #6b6b6b;\">" + note.ToSafeHtml() + "</span>";
    }

    /// <summary>
    /// Builds one summary mail for an observer that covers several documents, each with its own
    /// observer link. The main button goes to the private document list.
    /// </summary>
    public async Task<FormattedMailMessage> FormatObserversNotificationAsync(
        List<(Guid ObserverId, Document Doc)> observersDocs,
        IObserverTicketProvider observerTicketProvider,
        string recipient,
        Guid? subscriptionId)
    {
        // Creator names are de-duplicated and joined with a comma and no space. Creators A, A, B
        // give "A,B".
        string submissionList = string.Join(",", observersDocs.Select(o => socialNameFormatter.GetDisplayName(o.Doc.CreatedBy)).Distinct().ToList());

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ObserversIntro"),
            submissionList);

        var sb = new StringBuilder();
        string alignCenter = "style=\"text-align: center;\"";
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";

        // With no documents the content stays empty, and only the intro, the button and the
        // contact message remain.
        if (observersDocs.Any())
        {
            sb.Append($"<h3 {alignCenter}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Documents")}:</h3>");
            sb.Append(tableStart);
            // MaximumItemsInBatchNotifications limits how many documents get a row, not how many
            // pairs are read.
            int maxItems = appGeneralConfig.Value.MaximumItemsInBatchNotifications;
            // Pairs are grouped by document id, and only the first
            // MaximumItemsInBatchNotifications documents, in first-seen order, get a row. Later
            // documents are left out of the list.
            foreach (var doc in observersDocs.GroupBy(o => o.Doc.Id).Take(maxItems))
            {
                // primeiro observador para o documento:
                var observerId = doc.First().ObserverId;
                // Cada documento com o seu respectivo link por observador:
                Uri publicObserverUri = await mailFormatter.GetPublicObserverUriAsync(doc.First().Doc, observerId, observerTicketProvider);

                sb.Append(rowStart);
                sb.Append(formatDocumentsLinkTableRow(doc.First().Doc.Name.ToSafeHtml(), publicObserverUri.AbsoluteUri, observerId != observersDocs.Last().ObserverId));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            {"content",  HtmlValue.BypassSecurityTrust(sb.ToString()) },
            {"buttonLink", documentListUri},
            {"buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocuments")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };
        // The subject is fixed text with no placeholders, unlike the single-document mails.
        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "ObserversDocuments");
        return await formatWithCommonValuesAsync(subject, "MultipleInfo", values, recipient, subscriptionId);
    }

    /// <summary>
    /// Builds the batch mail that lists a recipient's pending sign and approve actions, with one
    /// row per document and one link per action type. The button can open batch signing for all
    /// actions.
    /// </summary>
    public async Task<FormattedMailMessage> FormatPendingActionNotificationAsync(
        ParticipantNotificationCollectionDto notificationCollection,
        string recipientEmail,
        IFlowActionTicketProvider flowActionTicketProvider,
        string recipient,
        Guid userId,
        NotificationLanguage? language)
    {
        // Rows come from CollectionFlowActions, while the batch ticket further down covers
        // AllFlowActions. The displayed groups are capped at MaximumItemsInBatchNotifications.
        var actions = notificationCollection.CollectionFlowActions;
        var groupedActions = actions.GroupBy(n => n.Doc.Id);
        // Take over the GroupBy result is deferred, so both the loop and the Count() check below
        // re-run the grouping over actions.
        var displayedGroupedActions = groupedActions.Take(appGeneralConfig.Value.MaximumItemsInBatchNotifications);
        string submissionList = string.Join(",", actions.Select(n => socialNameFormatter.GetDisplayName(n.Doc.CreatedBy)).Distinct().ToList());
        // documentCount comes from the collection itself, not from the groups. It drives the intro
        // number and the view-all hint.
        int documentCount = notificationCollection.CountDocuments;

        // The description of the first action's document is used for the whole mail. First
        // requires at least one action.
        string? description = actions.First().Doc.Description;

        var sb = new StringBuilder();
        string alignCenter = "style=\"text-align: center;\"";
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";

        if (groupedActions.Any())
        {
            if (!string.IsNullOrEmpty(description))
            {
                sb.Append(mailFormatter.BuildDescriptionHtml(description, ""));
            }

            sb.Append($"<h3 {alignCenter}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Documents")}:</h3>");
            sb.Append(tableStart);
            // The style string is wrapped as an HtmlValue so it can be interpolated into
            // HtmlValue.FromInterpolated next to the URIs and localized labels.
            var anchorStyleHtmlValue = HtmlValue.BypassSecurityTrust(anchorStyle);
            foreach (var group in displayedGroupedActions)
            {
                sb.Append(rowStart);
                List<HtmlValue> anchors = new();

                // Only the first signer action of a document gets a link, and the same holds for
                // approval below. A document with both gets two anchors joined by " - ".
                var signAction = group.FirstOrDefault(fa => fa.Type == ParticipantNotificationType.FlowActionSigner);
                if (signAction != null)
                {
                    // Each link issues its own email ticket for that flow action, the recipient
                    // email and the rule user. Formatting this mail therefore issues one ticket
                    // per linked action, and FlowActionId must be set on those actions.
                    var signActionTicket = await flowActionTicketProvider.IssueEmailTicketAsync(signAction.FlowActionId!.Value, recipientEmail, signAction.RuleUserId);
                    // The sign link uses the key of the group's first document; all items in a
                    // group share the same Doc.Id.
                    var signUri = mailFormatter.AppendCulture(mailFormatter.GetPublicSignatureUri(group.First().Doc.Key, signActionTicket), language);

                    var signActionAnchor = HtmlValue.FromInterpolated($"<a href=\"{signUri}\" {anchorStyleHtmlValue} class=\"public-action-link\"><strong {anchorStyleHtmlValue}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Sign")}</strong></a>");
                    anchors.Add(signActionAnchor);
                }

                var approveAction = group.FirstOrDefault(fa => fa.Type == ParticipantNotificationType.FlowActionApprover);
                if (approveAction != null)
                {
                    var approveActionTicket = await flowActionTicketProvider.IssueEmailTicketAsync(approveAction.FlowActionId!.Value, recipientEmail, approveAction.RuleUserId);
                    // The approve link has the same shape as the sign link but targets the public
                    // approval page.
                    var approveUri = mailFormatter.AppendCulture(mailFormatter.GetPublicApprovalUri(group.First().Doc.Key, approveActionTicket), language);

                    var approveActionAnchor = HtmlValue.FromInterpolated($"<a href=\"{approveUri}\" {anchorStyleHtmlValue} class=\"public-action-link\"><strong {anchorStyleHtmlValue}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Approve")}</strong></a>");
                    anchors.Add(approveActionAnchor);
                }

                // formatTableRow puts the document name on the left and the joined anchors
                // right-aligned, and every row gets a bottom border.
                sb.Append(formatTableRow(group.First().Doc.Name.ToSafeHtml(), string.Join(" - ", anchors), true));

                sb.Append(rowEnd);
            }

            sb.Append(tableEnd);

            // When the view-documents button is not hidden and the number shown differs from
            // CountDocuments, a localized hint is appended after the table. A cap of 10 with 14
            // documents shows 10 rows plus the hint.
            if (!appGeneralConfig.Value.HideMultipleDocumentNotificationViewDocumentsButton && displayedGroupedActions.Count() != documentCount)
            {
                sb.Append(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ButtonViewAllDocuments"));
            }
        }

        string templateName = "MultipleInfo";

        // The same hide flag selects the template without a button, so the hint above never
        // appears in a mail that lacks the button.
        if (appGeneralConfig.Value.HideMultipleDocumentNotificationViewDocumentsButton)
        {
            templateName = "MultipleInfoWithoutButton";
        }

        // The intro is a plural text filled with the document count and the comma-joined creator
        // names.
        HtmlValue intro = mailFormatter.FormatSafe(
           customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "PendingActionIntroPlural"),
           documentCount, submissionList);

        // Without batch signing, the button goes to the private document list.
        var linkUri = documentListUri;

        if (appGeneralConfig.Value.PublicBatchSignatureEnabled)
        {
            // FlowActionId must be set on every action in AllFlowActions, because .Value is read
            // for each of them.
            List<FlowActionDto.TicketAction> allActions = notificationCollection.AllFlowActions.ConvertAll(action =>
                                                                     new FlowActionDto.TicketAction(action.Doc.Id, action.FlowActionId!.Value, action.RuleUserId));
            // Calling this issues a ticket, so formatting the mail has that side effect.
            string allActionsTicket = await flowActionTicketProvider.IssueBatchActionInEmailTicketAsync(allActions, recipientEmail, userId);

            // The batch ticket becomes the ticket query parameter on the batch URI, and the
            // culture is appended after it.
            linkUri = mailFormatter.AppendCulture(publicBatchSignUri.AddOrSetQueryParam("ticket", allActionsTicket), language);
        }

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            {"content",  HtmlValue.BypassSecurityTrust(sb.ToString())  },
            {"buttonLink", linkUri},
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocuments")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };
        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "PendingAction");
        // This call uses the collection overload, so the organization settings depend on whether
        // the actions span several subscriptions.
        return await formatWithCommonValuesAsync(subject, templateName, values, recipient, notificationCollection);
    }

    /// <summary>
    /// Builds the batch mail for concluded documents, one row per document with a view link. The
    /// link leads to the observer page for observer notifications and to the public validate page
    /// otherwise.
    /// </summary>
    public async Task<FormattedMailMessage> FormatConcludedDocumentsAsync(
        ParticipantNotificationCollectionDto notificationCollection,
        IObserverTicketProvider observerTicketProvider,
        string recipient)
    {
        // This mail reads Collection, not CollectionFlowActions, so observer notifications are
        // included.
        var actions = notificationCollection.Collection;
        var groupedActions = actions.GroupBy(n => n.Doc.Id);
        // This is the same deferred Take as in the pending-action mail: the loop and the Count()
        // check each re-evaluate the grouping.
        var displayedGroupedActions = groupedActions.Take(appGeneralConfig.Value.MaximumItemsInBatchNotifications);
        // Unlike the other batch mails, creator names here are joined with a comma followed by a
        // space.
        string submissionList = string.Join(", ", actions.Select(n => socialNameFormatter.GetDisplayName(n.Doc.CreatedBy)).Distinct().ToList());
        int documentCount = notificationCollection.CountDocuments;

        string? description = actions.First()?.Doc.Description;

        var sb = new StringBuilder();
        string alignCenter = "style=\"text-align: center;\"";
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";

        if (groupedActions.Any())
        {
            if (!string.IsNullOrEmpty(description))
            {
                sb.Append(mailFormatter.BuildDescriptionHtml(description, ""));
            }

            sb.Append($"<h3 {alignCenter}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Documents")}:</h3>");
            sb.Append(tableStart);

            foreach (var group in displayedGroupedActions)
            {
                var action = group.First();
                var doc = group.First().Doc;
                if (action != null)
                {
                    sb.Append(rowStart);

                    Uri uri;
                    // Only the first notification of each document decides the link type.
                    // ObserverId must be set when that first notification is an observer
                    // notification.
                    if (action.Type == ParticipantNotificationType.Observer)
                    {
                        // This call may issue an observer ticket for each displayed document.
                        uri = await mailFormatter.GetPublicObserverUriAsync(doc, action.ObserverId!.Value, observerTicketProvider);
                    }
                    else
                    {
                        // "validate/" has no leading slash, so it resolves under SiteUrl's path. A
                        // SiteUrl path of /app/ gives /app/validate/{key}, while /app without a
                        // trailing slash has its last segment replaced and gives /validate/{key}.
                        uri = new Uri(siteUri, "validate/" + doc.Key);
                    }
                    // The anchor is a plain string with anchorStyle inlined, and formatTableRow
                    // adds it to the content unchanged.
                    string link = $"<a href=\"{uri}\" {anchorStyle} class=\"public-action-link\"><strong {anchorStyle}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")}</strong></a>";

                    sb.Append(formatTableRow(doc.Name.ToSafeHtml(), link, true));

                    sb.Append(rowEnd);
                }
            }

            sb.Append(tableEnd);

            // This follows the same rule as the pending-action hint, but under its own
            // configuration flag for concluded documents.
            if (!appGeneralConfig.Value.HideMultipleConcludedDocumentNotificationViewDocumentsButton && displayedGroupedActions.Count() != documentCount)
            {
                sb.Append(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ButtonViewAllDocuments"));
            }
        }
        string templateName = "MultipleInfo";
        // When the concluded-documents button is hidden, the template without a button is used.
        if (appGeneralConfig.Value.HideMultipleConcludedDocumentNotificationViewDocumentsButton)
        {
            templateName = "MultipleInfoWithoutButton";
        }

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentsConcludedIntroPlural"),
            documentCount, submissionList);
        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            {"content",  HtmlValue.BypassSecurityTrust(sb.ToString())},
            {"buttonLink",documentListUri},
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocuments")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };
        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "DocumentsCompleted");
        return await formatWithCommonValuesAsync(subject, templateName, values, recipient, notificationCollection);
    }

    /// <summary>
    /// Single-document approval request. It has the same layout as the default form of the pending
    /// signature mail, but it links to the public approval page and has no HSM or QR variants.
    /// </summary>
    public async Task<FormattedMailMessage> FormatPendingApprovalNotificationAsync(Document doc, string ticket, string recipient, NotificationLanguage? language)
    {
        var publicApprovalUri = mailFormatter.AppendCulture(mailFormatter.GetPublicApprovalUri(doc.Key, ticket), language);

        HtmlValue intro = mailFormatter.FormatSafe(
               customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "PendingApprovalText"),
               doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy));

        string contentText = !string.IsNullOrEmpty(doc.Description) ?
           mailFormatter.BuildDescriptionHtml(doc.Description, "") : string.Empty;

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            {"content",  HtmlValue.BypassSecurityTrust(contentText) },
            {"buttonLink", publicApprovalUri},
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };
        // The subject is localized and takes the document name as its only argument.
        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "PendingApproval"), doc.Name);
        return await formatWithCommonValuesAsync(subject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Tells an observer that one signer has signed. The subject comes from the caller, and the
    /// button opens the observer page for observerId.
    /// </summary>
    public async Task<FormattedMailMessage> FormatSignatureCompletedNotificationAsync(string baseSubject, Document doc, User signer, Guid observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri publicObserverUri = await mailFormatter.GetPublicObserverUriAsync(doc, observerId, observerTicketProvider);

        // The three arguments fill the text in order: document name, creator display name, signer
        // display name.
        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "SignatureCompletedText"),
            doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy), socialNameFormatter.GetDisplayName(signer));

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", publicObserverUri },
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// This mirrors the signature-completed mail, with the approver in third position and its own
    /// localized text.
    /// </summary>
    public async Task<FormattedMailMessage> FormatApprovalCompletedNotificationAsync(string baseSubject, Document doc, User approver, Guid observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri publicObserverUri = await mailFormatter.GetPublicObserverUriAsync(doc, observerId, observerTicketProvider);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ApprovalCompletedText"),
            doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy), socialNameFormatter.GetDisplayName(approver));

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", publicObserverUri},
            {"buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Notifies about a refused document. The reason is shown under the localized RefusalReason
    /// label.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentRefusalNotificationAsync(
        string baseSubject,
        Document doc,
        Agent rejector,
        string reason,
        Guid? observerId,
        IObserverTicketProvider observerTicketProvider,
        string recipient
        )
    {
        // When observerId is null, the button falls back to the private document URI built from
        // the document instead of a ticketed observer link.
        Uri publicObserverUri = observerId.HasValue ?
            await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue intro = mailFormatter.FormatSafe(
           customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentRefusalText"),
           doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy), socialNameFormatter.GetDisplayName(rejector));

        // The reason block is built in every case here, even when the reason is empty.
        string description = mailFormatter.BuildDescriptionHtml(reason, customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "RefusalReason"));

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            { "content", HtmlValue.BypassSecurityTrust(description) },
            {"buttonLink",publicObserverUri },
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Uses the same link fallback as the refusal mail. The intro names only the document and the
    /// agent that canceled it.
    /// </summary>
    public async Task<FormattedMailMessage> FormatCanceledDocumentAsync(
        string baseSubject,
        Document doc,
        Agent canceledBy,
        Guid? observerId,
        string reason,
        IObserverTicketProvider observerTicketProvider,
        string recipient
        )
    {
        // The parameter order differs from the refusal method: here observerId comes before
        // reason.
        Uri publicObserverUri = observerId.HasValue ?
            await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue intro = mailFormatter.FormatSafe(
           customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentCanceledText"),
           doc.Name, socialNameFormatter.GetDisplayName(canceledBy));

        string description = mailFormatter.BuildDescriptionHtml(reason, customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CancelReason"));

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            { "content",HtmlValue.BypassSecurityTrust(description) },
            {"buttonLink",publicObserverUri },
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument") },
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Same link fallback as the refusal and cancel mails. The intro names the document and the
    /// agent that paused it.
    /// </summary>
    public async Task<FormattedMailMessage> FormatPausedDocumentAsync(
        string baseSubject,
        Document doc,
        Agent pausedBy,
        Guid? observerId,
        string reason,
        IObserverTicketProvider observerTicketProvider,
        string recipient
        )
    {
        Uri publicObserverUri = observerId.HasValue ? await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue intro = mailFormatter.FormatSafe(
           customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentPausedText"),
           doc.Name, socialNameFormatter.GetDisplayName(pausedBy));

        // Unlike refusal and cancel, an empty reason yields empty content instead of a labelled
        // block.
        string description = !string.IsNullOrEmpty(reason) ? mailFormatter.BuildDescriptionHtml(reason, customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "PauseReason")) : string.Empty;

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            {"content", HtmlValue.BypassSecurityTrust(description) },
            {"buttonLink",publicObserverUri},
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Uses the SimpleInfo template with a single text field and no content block.
    /// </summary>
    public async Task<FormattedMailMessage> FormatResumedDocumentAsync(string baseSubject, Document doc, Agent resumedBy, Guid? observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri publicObserverUri = observerId.HasValue ? await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentResumedText"),
            doc.Name, socialNameFormatter.GetDisplayName(resumedBy));

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", publicObserverUri},
            {"buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// The text names the document and its creator. The observer link fallback matches the other
    /// observer mails.
    /// </summary>
    public async Task<FormattedMailMessage> FormatExpiredDocumentNotificationAsync(string baseSubject, Document doc, Guid? observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri publicObserverUri = observerId.HasValue ? await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ExpiredDocumentText"),
            doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy));

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", publicObserverUri},
            {"buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Uses the observer link when the notified user has an Observer, and the private document page
    /// otherwise. The recipient name comes from the notified user rather than from a separate
    /// parameter.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentVersionAddedNotificationAsync(
        string baseSubject,
        Document doc,
        string oldName,
        Agent uploader,
        NotificationUserObserverDto notificationUser,
        IObserverTicketProvider observerTicketProvider
        )
    {
        Uri publicObserverUri = notificationUser.Observer != null ?
            await mailFormatter.GetPublicObserverUriAsync(doc, notificationUser.Observer.Id, observerTicketProvider) :
            mailFormatter.BuildPrivateDocumentUri(doc);

        // The first placeholder is filled with oldName as passed, not with the document's current
        // name.
        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentVersionAddedText"),
            oldName, socialNameFormatter.GetDisplayName(doc.CreatedBy), socialNameFormatter.GetDisplayName(uploader));

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", publicObserverUri},
            {"buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, socialNameFormatter.GetDisplayName(notificationUser), doc.SubscriptionId);
    }

    /// <summary>
    /// Returns one td cell whose whole text is a link, without the enclosing tr, which the caller
    /// adds. The name and link are inserted as given, so callers pass the name through ToSafeHtml
    /// first.
    /// </summary>
    private string formatDocumentsLinkTableRow(string? name, string? link, bool borderBottom)
    {
        string border = borderBottom ? "border-bottom: 1px solid #e1e2e3;" : "";
        string padding = "padding-top: 0.5em; padding-bottom: 0.5em;";
        return $"<td style=\"{border} {padding}\"><a class=\"item-link\" href=\"{link}\" {anchorStyle}><strong {anchorStyle}>{name}</strong></a></td>";
    }

    /// <summary>
    /// Returns one or two td cells without the enclosing tr. A null text leaves out its cell, while
    /// an empty string still emits an empty cell. ("A", null, false) gives one cell; ("A", "",
    /// true) gives two, both bordered.
    /// </summary>
    private string formatTableRow(string? textLeft, string? textRight, bool borderBottom)
    {
        string border = borderBottom ? "border-bottom: 1px solid #e1e2e3;" : "";
        string padding = "padding-top: 0.5em; padding-bottom: 0.5em;";

        string columnLeft = textLeft == null ? "" : $"<td style=\"{border} {padding}\">{textLeft}</td>";
        // The right cell is right-aligned so action links and role labels line up at the table
        // edge.
        string columnRight = textRight == null ? "" : $"<td style=\"text-align: Right; {border} {padding}\">{textRight}</td>";

        return columnLeft + columnRight;
    }

    /// <summary>
    /// Wraps formatTableRow in the same tr markup that the list methods write inline.
    /// </summary>
    private void addTableRow(StringBuilder sb, string? textLeft, string? textRight, bool borderBottom)
    {
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";

        sb.Append(rowStart);
        sb.Append(formatTableRow(textLeft, textRight, borderBottom));
        sb.Append(rowEnd);
    }

    /// <summary>
    /// Renders an added or deleted flow action as row cells: people on the left and a localized
    /// role label on the right. Any action type outside the four handled cases throws
    /// NotSupportedException, which aborts the whole edited-flow mail.
    /// </summary>
    private string formatFlowAction(FlowAction action, bool borderBottom)
    {
        switch (action)
        {
            case Entities.Signer signer:
                {
                    // The identifier handler is chosen by the action's IdentifierType, and Item1
                    // of IdentifierOrEmail is shown under the name after a line break.
                    var identifierHanlder = identifierHandlerProvider.GetHandlerOfType(action.IdentifierType);
                    return formatTableRow(socialNameFormatter.GetDisplayName(signer.User).ToSafeHtml() + "<br/>" + identifierHanlder.IdentifierOrEmail(signer.User).Item1.ToSafeHtml(), customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Signer"), borderBottom);
                }

            case Entities.Approver approver:
                {
                    var identifierHanlder = identifierHandlerProvider.GetHandlerOfType(action.IdentifierType);
                    return formatTableRow(socialNameFormatter.GetDisplayName(approver.User).ToSafeHtml() + "<br/>" + identifierHanlder.IdentifierOrEmail(approver.User).Item1.ToSafeHtml(), customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Approver"), borderBottom);
                }
            case Entities.SignRule signruleaction:
                {
                    // Rule actions list the name of every rule user on its own line and show no
                    // identifier.
                    string users = string.Join("<br/>", signruleaction.SignRuleUsers.Select(sru => socialNameFormatter.GetDisplayName(sru.User).ToSafeHtml()));
                    return formatTableRow(users, customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "signRule"), borderBottom);
                }
            case Entities.ApproverRule approverruleaction:
                {
                    string users = string.Join("<br/>", approverruleaction.ApproverRuleUsers.Select(aru => socialNameFormatter.GetDisplayName(aru.User).ToSafeHtml()));
                    return formatTableRow(users, customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "approverRule"), borderBottom);
                }
            default:
                throw new NotSupportedException($"Unsupported type: {action.GetType()}");
        }
    }

    /// <summary>
    /// Describes flow edits to an observer in up to four sections: added actions, deleted actions,
    /// added observers and deleted observers. Each section appears only when its list has items,
    /// and if all four are empty the content is empty.
    /// </summary>
    public async Task<FormattedMailMessage> FormatEditedFlowAsync(
        string baseSubject,
        Document doc,
        Guid observerId,
        DocumentEventFlowEditedDetails editedDetails,
        Agent currentUser,
        IObserverTicketProvider observerTicketProvider,
        string recipient
        )
    {
        var addedActions = editedDetails.AddedActions;
        var deletedActions = editedDetails.DeletedActions;
        var addedObservers = editedDetails.AddedObservers;
        var deletedObservers = editedDetails.DeletedObservers;

        var sb = new StringBuilder();
        string alignCenter = "style=\"text-align: center;\"";
        string rowStart = "<tr style=\"padding:0;vertical-align:top;\">";
        string rowEnd = "</tr>";

        // Modifications
        if (addedActions.Any())
        {
            sb.Append($"<h3 {alignCenter}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "AddedActions")}:</h3>");
            sb.Append(tableStart);
            // Only the last row of each table has no bottom border. With three items, rows 0 and 1
            // get borders and row 2 does not.
            for (int i = 0; i < addedActions.Count; i++)
            {
                sb.Append(rowStart);
                sb.Append(formatFlowAction(addedActions[i], i != addedActions.Count - 1));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        if (deletedActions.Any())
        {
            sb.Append($"<h3 {alignCenter}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DeletedActions")}:</h3>");
            sb.Append(tableStart);
            for (int i = 0; i < deletedActions.Count; i++)
            {
                sb.Append(rowStart);
                sb.Append(formatFlowAction(deletedActions[i], i != deletedActions.Count - 1));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        if (addedObservers.Any())
        {
            sb.Append($"<h3 {alignCenter}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "AddedObservers")}:</h3>");
            sb.Append(tableStart);
            for (int i = 0; i < addedObservers.Count; i++)
            {
                sb.Append(rowStart);
                var user = addedObservers[i].User;
                // Observers carry no identifier type of their own here, so the user's default
                // identifier type is used. It is null when the user has no default identifier.
                var identifier = user.GetDefaultIdentifier()?.Type;
                var identifierHandler = identifierHandlerProvider.GetHandlerOfType(identifier);
                sb.Append(formatTableRow(socialNameFormatter.GetDisplayName(addedObservers[i].User).ToSafeHtml(), identifierHandler.IdentifierOrEmail(user).Item1.ToSafeHtml(), i != addedObservers.Count - 1));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        if (deletedObservers.Any())
        {
            sb.Append($"<h3 {alignCenter}>{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DeletedObservers")}:</h3>");
            sb.Append(tableStart);
            for (int i = 0; i < deletedObservers.Count; i++)
            {
                sb.Append(rowStart);
                var user = deletedObservers[i].User;
                var identifier = user.GetDefaultIdentifier()?.Type;
                var identifierHandler = identifierHandlerProvider.GetHandlerOfType(identifier);
                sb.Append(formatTableRow(socialNameFormatter.GetDisplayName(deletedObservers[i].User).ToSafeHtml(), identifierHandler.IdentifierOrEmail(user).Item1.ToSafeHtml(), i != deletedObservers.Count - 1));
                sb.Append(rowEnd);
            }
            sb.Append(tableEnd);
        }

        // observerId is required here, unlike the other observer mails that fall back to the
        // private document page.
        Uri publicObserverUri = await mailFormatter.GetPublicObserverUriAsync(doc, observerId, observerTicketProvider);

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "EditedFlowIntro"), doc.Name, socialNameFormatter.GetDisplayName(currentUser)) },
            { "content", HtmlValue.BypassSecurityTrust(sb.ToString()) },
            {"buttonLink", publicObserverUri },
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Without observerId, the button goes to the public validate page under SiteUrl, using the
    /// same relative resolution as the concluded batch mail.
    /// </summary>
    public async Task<FormattedMailMessage> FormatSignatureConcludedDocumentAsync(Document doc, Guid? observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        Uri publicObserverUri = observerId.HasValue ?
            await mailFormatter.GetPublicObserverUriAsync(doc, observerId.Value, observerTicketProvider) :
            new Uri(siteUri, "validate/" + doc.Key);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "SignatureConcludedText"),
            doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy));

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            { "buttonLink", publicObserverUri },
            { "buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            { "contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        // The subject shares the DocumentCompleted text with the fast-signature mail.
        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "DocumentCompleted"), doc.Name);
        return await formatWithCommonValuesAsync(subject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Issues a fresh observer email ticket directly and builds the link from it, without calling
    /// AppendCulture.
    /// </summary>
    public async Task<FormattedMailMessage> FormatAddedObserverAsync(Document doc, Guid observerId, IObserverTicketProvider observerTicketProvider, string recipient)
    {
        string ticket = await observerTicketProvider.IssueObserverEmailTicketAsync(doc.Id, observerId);
        var publicObserverUri = mailFormatter.GetPublicObserverUri(doc.Key, ticket);

        HtmlValue text = mailFormatter.FormatSafe(
           customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "AddedObserverText"),
           doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy));

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", publicObserverUri},
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "AddedAsObserver");
        return await formatWithCommonValuesAsync(subject, "SimpleInfo", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// This mail has no button: it uses SimpleInfoWithoutButton, and its subject text comes from
    /// the Notifications localizer rather than EmailSubjects.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDeletedDocumentAsync(Document doc, string recipientName)
    {
        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DeletedDocumentText"),
            doc.Name);

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Notifications, "DocumentDeleted"), doc.Name);
        return await formatWithCommonValuesAsync(subject, "SimpleInfoWithoutButton", values, recipientName, doc.SubscriptionId);
    }

    /// <summary>
    /// Expects the document's first flow action to be a Signer, because signer! is dereferenced
    /// below.
    /// </summary>
    public async Task<FormattedMailMessage> FormatCompletedFastSignatureAsync(Document doc)
    {
        // The button links to the validation page by appending the document key as a path segment
        // to validationLinkUri.
        var validationUri = validationLinkUri.AppendPath(doc.Key);
        var signer = doc.FlowActions.FirstOrDefault() as Entities.Signer;

        // A strict comparison: with a limit of 1000, a FileSize of 999 counts as attached and 1000
        // does not. The flag only changes the text; no file is attached by this method.
        bool attachment = doc.FileSize < appGeneralConfig.Value.EmailAttachmentSizeLimit;

        // When attached, the fixed, non-localized suffix is the third format argument. Otherwise
        // an empty string takes its place.
        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "CompletedFastSignatureText"),
           doc.Name,
           socialNameFormatter.GetDisplayName(signer!.User),
           attachment ? " e está disponível no anexo" : "");

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", validationUri},
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "DocumentCompleted"), doc.Name);
        // No recipient name is passed, so the mail is formatted with a null recipientName.
        return await formatWithCommonValuesAsync(subject, "SimpleInfo", values, subscriptionId: doc.SubscriptionId);
    }

    /// <summary>
    /// Chooses texts on two flags. A non-empty subscriptionName means joining an organization, and
    /// a non-empty setPasswordUrl makes the button lead to setting a password instead of the site
    /// root.
    /// </summary>
    public async Task<FormattedMailMessage> FormatWelcomeAsync(User user, string? setPasswordUrl, string? subscriptionName, Guid? subscriptionId)
    {
        // The leading slash resolves the features image from the host root, regardless of any path
        // in SiteUrl.
        Uri featuresImageSource = new Uri(siteUri, "/theme-assets/mail-features");
        bool hasSetPasswordUrl = !string.IsNullOrEmpty(setPasswordUrl);
        bool isAffiliation = !string.IsNullOrEmpty(subscriptionName);

        var values = new Dictionary<string, HtmlValue>()
        {
            { "hello", mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "HelloUser"), socialNameFormatter.GetDisplayName(user)) },
            { "welcomeTo", mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "WelcomeTo"), generalConfig.Value.SiteName) },
            { "welcomeReason", isAffiliation ? mailFormatter.FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "JoinOrganizationInvite"), subscriptionName!) : customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ParticipatedDocumentConcluded") },
            { "tipsIntro", isAffiliation ? customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "FirstAccess") : customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "FirstDocument") },
            { "signTip", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "SignIsEasy") },
            { "nextStep", hasSetPasswordUrl ? customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "TryCompleteRegistration") : customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "TryNow") },
            { "buttonLink", hasSetPasswordUrl ? (HtmlValue)setPasswordUrl! : (HtmlValue)siteUri},
            { "buttonMessage", hasSetPasswordUrl ? customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "SetPassword") : customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Start") },
            { "contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") },
            { "MailFeatures", featuresImageSource}
        };

        // The subject comes from the Emails localizer, not EmailSubjects, and is filled with the
        // user's display name.
        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "WelcomeUser"), socialNameFormatter.GetDisplayName(user));
        return await formatWithCommonValuesAsync(subject, "Welcome", values, subscriptionId: subscriptionId);
    }

    /// <summary>
    /// Both overloads render tags through formatTag and ToCommaSeparatedString. This one takes
    /// entity tags; the other takes the JSON form found in edit details.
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
    /// A tag without a label shows only its value; a tag with a label shows both in parentheses.
    /// ("Dept", "HR") gives "(Dept,HR)", and ("", "X") gives "X".
    /// </summary>
    private static string formatTag(string? label, string? value)
    {
        if (string.IsNullOrEmpty(label))
        {
            return value!;
        }
        return $"({label},{value})";
    }

    /// <summary>
    /// Lists each changed piece of document information as a label/value row in a fixed order:
    /// name, description, current tags, deleted tags, expiration date. This mail has no button.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentInformationUpdatedAsync(Document doc, Agent agent, string recipient, DocumentEventInformationEditedDetailsJson details)
    {
        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentInfoUpdatedText"),
            doc.Name, socialNameFormatter.GetDisplayName(agent));

        List<(string, string)> updatedInfos = new();
        if (details.HasChangedName)
        {
            // The previous and current names go through ToSafeHtml before they are formatted into
            // the localized InfoFromTo text.
            updatedInfos.Add((customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "InfoName"), string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "InfoFromTo"), details.PreviousName.ToSafeHtml(), details.CurrentName.ToSafeHtml())));
        }
        if (details.HasChangedDescription)
        {
            // A cleared description is shown as the localized InfoRemoved text, which then goes
            // through ToSafeHtml like a real description.
            string description = !string.IsNullOrEmpty(details.CurrentDescription) ? details.CurrentDescription : customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "InfoRemoved");
            updatedInfos.Add((customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "InfoDescription"), description.ToSafeHtml()));
        }

        if (details.HasChangedTags)
        {
            // The tags row shows the document's tags as they are now, read from doc.DocumentTags
            // rather than from details.
            string tags = formatTags(doc.DocumentTags);
            updatedInfos.Add((customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "InfoCurrentTags"), tags.ToSafeHtml()));
        }

        // Deleted tags come from details, and they get their own row only when the list is
        // non-null and has items.
        if (details.DeletedTags?.Any() == true)
        {
            string deletedTags = formatTags(details.DeletedTags);
            updatedInfos.Add((customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "InfoDeletedTags"), deletedTags.ToSafeHtml()));
        }

        // A cleared expiration shows InfoRemoved. Otherwise SignerDateFormatter formats the date
        // with the "d" format.
        if (details.HasChangedExpirationDate)
        {
            string expirationDate = customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "InfoRemoved");
            if (doc.ExpirationDate.HasValue)
            {
                expirationDate = dateFormatter.FormatDate(doc.ExpirationDate.Value, "d");
            }

            updatedInfos.Add((customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "InfoExpirationDate"), expirationDate));
        }

        var sb = new StringBuilder();

        sb.Append(tableStart);
        // The test i + 1 < Count leaves only the final row without a border. With an empty list
        // the table has no rows.
        for (int i = 0; i < updatedInfos.Count; i++)
        {
            var (label, value) = updatedInfos[i];
            addTableRow(sb, label, value, i + 1 < updatedInfos.Count);
        }
        sb.Append(tableEnd);

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", text },
            { "content", HtmlValue.BypassSecurityTrust(sb.ToString()) },
            { "contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "DocumentInformationUpdated"), doc.Name);
        return await formatWithCommonValuesAsync(subject, "MultipleInfoWithoutButton", values, recipient, doc.SubscriptionId);
    }

    /// <summary>
    /// Lists attachment names one per row, with an empty right cell, and links the button to the
    /// private document page. The recipient name is the notified user's display name passed through
    /// ToSafeHtml.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentAttachmentsAddedNotificationAsync(
        string baseSubject,
        Document doc,
        Agent agent,
        NotificationUserDto notificationUser,
        List<Attachment> attachments)
    {
        Uri publicObserverUri = mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentAttachmentsAddedText"),
            socialNameFormatter.GetDisplayName(agent), doc.Name);

        var sb = new StringBuilder();

        sb.Append(tableStart);
        for (int i = 0; i < attachments.Count; i++)
        {
            var att = attachments[i];
            // string.Empty rather than null keeps an empty right cell in each row.
            addTableRow(sb, att.Name.ToSafeHtml(), string.Empty, i + 1 < attachments.Count);
        }
        sb.Append(tableEnd);

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", text },
            { "content", HtmlValue.BypassSecurityTrust(sb.ToString()) },
            { "buttonLink", publicObserverUri},
            {"buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "MultipleInfo", values, socialNameFormatter.GetDisplayName(notificationUser).ToSafeHtml(), doc.SubscriptionId);
    }

    /// <summary>
    /// Single-attachment variant. The text names the attachment, the document and the agent, in
    /// that order.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDocumentAttachmentDeletedNotificationAsync(
        string baseSubject,
        Document doc,
        Agent agent,
        NotificationUserDto notificationUser,
        Attachment attachment
        )
    {
        Uri publicObserverUri = mailFormatter.BuildPrivateDocumentUri(doc);

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentAttachmentDeletedText"),
            attachment.Name, doc.Name, socialNameFormatter.GetDisplayName(agent));

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", publicObserverUri},
            {"buttonMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ViewDocument")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(baseSubject, "SimpleInfo", values, socialNameFormatter.GetDisplayName(notificationUser).ToSafeHtml(), doc.SubscriptionId);
    }

    /// <summary>
    /// A null location makes the link the site root itself. A relative location resolves against
    /// SiteUrl: reports/x under a SiteUrl path of /app/ gives /app/reports/x.
    /// </summary>
    public async Task<FormattedMailMessage> FormatReportAvailableNotificationAsync(
        string? location,
        string? userName,
        Guid? subscriptionId)
    {
        var linkUri = new Uri(siteUri, location ?? "");

        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "SubjectReportAvailable");

        // The localized text is passed to FormatSafe with no format arguments.
        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ReportAvailable")
        );

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"buttonLink", linkUri},
            {"buttonMessage",  customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DownloadReport")},
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(subject, "SimpleInfo", values, userName, subscriptionId);
    }

    /// <summary>
    /// Error counterpart of the report mail: it uses the same subscription lookup but a template
    /// with no button.
    /// </summary>
    public async Task<FormattedMailMessage> FormatReportErrorNotificationAsync(
        string? userName,
        Guid? subscriptionId)
    {
        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "SubjectReportError");

        HtmlValue text = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ReportError")
        );

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", text },
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(subject, "SimpleInfoWithoutButton", values, userName, subscriptionId);
    }

    /// <summary>
    /// The code appears in the subject and, together with the document name, in the body text.
    /// </summary>
    public async Task<FormattedMailMessage> FormatEmailAuthenticationCodeAsync(string documentName, string code, string recipient, Guid? subscriptionId)
    {
        string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "SubjectAuthenticationCode"), code);

        var values = new Dictionary<string, HtmlValue>
        {
            { "text", mailFormatter.FormatSafe(
                customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "AuthenticationCode"),
                documentName, code) },
            {"contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };

        return await formatWithCommonValuesAsync(subject, "SimpleInfoWithoutButton", values, recipient, subscriptionId);
    }

    /// <summary>
    /// Only the first MaximumItemsInBatchNotifications documents are listed. The intro names the
    /// creators of the listed documents only, while its count is CountDocuments for the whole
    /// collection.
    /// </summary>
    public async Task<FormattedMailMessage> FormatDeletedDocumentsAsync(
        ParticipantNotificationCollectionDto notificationCollection,
        string recipient)
    {
        // ToList materializes the groups, so the later uses of firstGroup do not group again.
        var firstGroup = notificationCollection.CollectionFlowActions
            .GroupBy(notification => notification.Doc.Id)
            .Take(appGeneralConfig.Value.MaximumItemsInBatchNotifications)
            .ToList();

        string agents = string.Join(",", firstGroup.SelectMany(g => g).Select(notification => socialNameFormatter.GetDisplayName(notification.Doc.CreatedBy)).Distinct().ToList());
        int documentCount = notificationCollection.CountDocuments;

        var sb = new StringBuilder();
        if (firstGroup.Count != 0)
        {
            sb.Append($"<h3 style=\"text-align: center;\">{customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "Documents")}:</h3>");
            sb.Append(tableStart);

            foreach (var group in firstGroup)
            {
                sb.Append("<tr style=\"padding:0;vertical-align:top;\">");
                // Each row shows the name on the left and an empty right cell, and every row has a
                // bottom border.
                sb.Append(formatTableRow(group.First().Doc.Name.ToSafeHtml(), "", true));
                sb.Append("</tr>");
            }

            sb.Append(tableEnd);
        }

        HtmlValue intro = mailFormatter.FormatSafe(
            customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "DocumentsDeletedIntroPlural"),
            documentCount, agents);

        var values = new Dictionary<string, HtmlValue>
        {
            { "intro", intro },
            { "content", HtmlValue.BypassSecurityTrust(sb.ToString()) },
            { "contactMessage", customLocalizerService.GetOrDefault(CustomLocalizers.Emails, "ContactMessage") }
        };
        string subject = customLocalizerService.GetOrDefault(CustomLocalizers.EmailSubjects, "DocumentsDeleted");
        // This call uses the collection overload, so documents from several subscriptions get no
        // organization settings.
        return await formatWithCommonValuesAsync(subject, "MultipleInfoWithoutButton", values, recipient, notificationCollection);
    }
}
