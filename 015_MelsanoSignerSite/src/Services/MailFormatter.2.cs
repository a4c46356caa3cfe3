/*
 * Builds the HTML bodies, subjects, links and SMS texts for the signing site's notifications, on
 * top of the engine's mail formatter. Most Format methods fill a dictionary of HtmlValue
 * placeholders with localized text from customLocalizerService. They then pass it to
 * FormatWithCommonValues, which adds the organization's theme colours, logo, support address and
 * greeting. That method renders a named template through the base FormatTemplateSafe, which loads
 * it via the overridden LoadTemplate. Every link is resolved against URIs derived once from
 * Config.SiteUrl in the constructor. FormatSafe escapes each argument before inserting it into a
 * localized pattern and returns the result as trusted HTML.
 */
using Melsano.Pki.Stores;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Api.Entities;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Signer.Api.Configuration;
using Melsano.Signer.InputFiles;
using Melsano.Signer.Site.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Melsano.Spa.Api.Agents;
using Melsano.Spa.Api.Controllers;
using Melsano.Spa.Api.Identity;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Controllers;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Services.PlatformSpecific;
using Melsano.Spa.Engine.HttpExceptions;
using Melsano.Spa.Engine.Parsers;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.BlobStorage.Providers;
using Melsano.Commons.BlobStorage.Cache;
using Melsano.Commons.BlobStorage.Cache.Providers;
using Melsano.Spa.Engine.Types;
using Melsano.Spa.Api.Configuration;
using Melsano.Commons.TrustArbitrator;
using EngineStringExtensions = Melsano.Spa.Engine.Services.StringExtensions;
using Melsano.Spa.Api.CustomExceptions;
using Newtonsoft.Json.Linq;
using Melsano.Signer.Api.Status;


namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// The nine generic arguments bind the engine formatter to this site's subscription, agent,
    /// access, authorization, event, entity and role types, so the FormatInvite override must use
    /// the same Invite closed type.
    /// </summary>
    public class MailFormatter : Spa.Engine.Services.EngineMailFormatter<Entities.Subscription, Entities.Agent, Entities.SubscriptionAccess, Api.Authorization.AuthorizationData, Api.Authorization.RootAuthorizationData, Api.EventTypes, Api.EntityTypes, Api.Roles, Api.RootRoles>
    {
        /// <summary>
        /// Placeholder names written by FormatWithCommonValues; the templates reference them by
        /// these exact strings, so renaming one breaks substitution.
        /// </summary>
        private const string ThemeColorKey = "ThemeColor";
        private const string ThemeLinkColorKey = "ThemeLinkColor";
        private const string AccentColorKey = "AccentColor";
        private const string ButtonTextColorKey = "ButtonTextColor";
        private const string LogoUrlKey = "logoUrl";
        private const string SupportEmailKey = "supportEmail";
        private const string ExtraContentKey = "organizationExtraContent";
        /// <summary>
        /// Joins an action URL and a subject into one string; BuildActionUrlSubject and
        /// ParseActionUrlSubject must agree on it.
        /// </summary>
        private const string ActionUrlSubjectSeparator = "||";
        /// <summary>
        /// Character budget for the whole text built by FormatPendingSignatureSMS, including the
        /// fixed message and the link.
        /// </summary>
        private const int SMSMaxLength = 160;

        /// <summary>
        /// Public so callers can supply pre-built HTML under the same key that
        /// FormatWithCommonValues scans for {{...}} placeholders.
        /// </summary>
        public const string ContentKey = "content";

        private readonly Uri siteUri;
        private readonly Uri privateAreaUri;
        private readonly Uri logoUri;

        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly IOptions<AppGeneralConfig> generalConfig;
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        private readonly CustomLocalizerService customLocalizerService;
        public MailFormatter( IOptions<Spa.Engine.Configuration.GeneralConfig> configAccessor, IOptions<Spa.Engine.Configuration.LabelsConfig> labelsAccessor, IResourceLoader resourceLoader, IStringLocalizerHelper stringLocalizerHelper, IThemeProvider themeProvider ,IdentifierHandlerProvider identifierHandlerProvider, IOptions<AppGeneralConfig> generalConfig,
            ICustomizableAssetLoader customizableAssetLoader, CustomLocalizerService customLocalizerService, Spa.Engine.ApplicationManager applicationManager) : base(configAccessor, labelsAccessor, resourceLoader, themeProvider, stringLocalizerHelper, applicationManager)
        {
            // Config.SiteUrl must be an absolute URL, otherwise the Uri constructor throws and the
            // formatter cannot be created.
            this.siteUri = new Uri(Config.SiteUrl);
            this.privateAreaUri = new Uri(siteUri, "/private/");
            // Default logo for mails sent without organization settings; FormatWithCommonValues
            // swaps it for mailSettings.LogoUrl when one is set.
            this.logoUri = new Uri(siteUri, "/theme-assets/light-logo"); //custom logo configured in organization settings should replace it on whatever place it is configured
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.generalConfig = generalConfig;
            this.customizableAssetLoader = customizableAssetLoader;
            this.customLocalizerService = customLocalizerService;
        }

        /// <summary>
        /// Mutates the caller's dictionary in place, overwriting any existing entries for the
        /// theme, logo, support, extra-content and greetings keys. Each organization setting falls
        /// back to the theme or config value when mailSettings or the single property is null.
        /// </summary>
        public string FormatWithCommonValues(string templateName, Dictionary<string, HtmlValue> values, string recipientName = null, OrganizationMailSettingsModel mailSettings = null)
        {
            values[ThemeColorKey] = mailSettings?.ThemeColor ?? Theme.Value.Primary;
            values[ThemeLinkColorKey] = mailSettings?.ThemeLinkColor ?? Theme.Value.Primary;
            values[AccentColorKey] = mailSettings?.ButtonBackgroundColor ?? Theme.Value.Accent;
            values[ButtonTextColorKey] = mailSettings?.ButtonTextColor ?? "fff";
            values[SupportEmailKey] = mailSettings?.SupportEmailAddress ?? Config.SupportEmailAddress;
            // Extra content is inserted as raw HTML after two line breaks; an empty or missing
            // value yields an empty placeholder instead of stray breaks.
            values[ExtraContentKey] = string.IsNullOrEmpty(mailSettings?.EmailExtraContent) ? "" : HtmlValue.FromInterpolated($"<br><br>{mailSettings.EmailExtraContent}"); // NOSONAR
            // A relative LogoUrl is resolved against siteUri, while an absolute one replaces it
            // entirely, as Uri combination does.
            values[LogoUrlKey] = string.IsNullOrEmpty(mailSettings?.LogoUrl) ? logoUri : new Uri(siteUri, mailSettings.LogoUrl);
            // A null, empty or whitespace-only name selects the generic greeting; otherwise the
            // name is escaped by FormatSafe into the personalised pattern.
            values["greetings"] = string.IsNullOrWhiteSpace(recipientName) ? customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "Greetings") : FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "GreetingsUser"), recipientName);

            // Only runs when the content holds at least one {{...}} token, and then substitutes
            // only {{ThemeLinkColor}} with the colour chosen above; other tokens are left as they
            // are. This must follow the colour assignments so the resolved colour is used.
            if (values.ContainsKey(ContentKey) && Regex.Match(values[ContentKey].EncodedValue, @"\{\{(.+?)\}\}").Success)
            {
                values[ContentKey] = HtmlValue.BypassSecurityTrust(values[ContentKey].EncodedValue.Replace("{{ThemeLinkColor}}", values[ThemeLinkColorKey].EncodedValue));
            }
           
            // Common values are filled before rendering, so every template rendered through here
            // can rely on these keys existing.
            return FormatTemplateSafe(templateName, values);
        }
        /// <summary>
        /// A null subject comes back as null, and an empty prefix leaves the subject unchanged;
        /// otherwise the prefix and subject are joined by one space, e.g. "[ACME]" and "Invoice"
        /// give "[ACME] Invoice".
        /// </summary>
        public string FormatSubjectWithOrganizationSettings(string subject, OrganizationMailSettingsModel mailSettings = null)
        {
            if (subject == null || string.IsNullOrEmpty(mailSettings?.EmailSubjectPrefix))
            {
                return subject;
            }
            return $"{mailSettings.EmailSubjectPrefix} {subject}";
        }

        /// <summary>
        /// Body and subject share the same mailSettings, so the organization's branding and subject
        /// prefix always come together.
        /// </summary>
        public FormattedMailMessage FormatMailWithOrganizationSettings(string subject, string templateName, Dictionary<string, HtmlValue> values, string recipientName = null, OrganizationMailSettingsModel mailSettings = null)
        {
            return new FormattedMailMessage
            {
                Content = FormatWithCommonValues(templateName, values, recipientName, mailSettings),
                Subject = FormatSubjectWithOrganizationSettings(subject, mailSettings)
            };
        }

        /// <summary>
        /// The relative path resolves against siteUri's path, so a SiteUrl without a trailing slash
        /// loses its last segment; the ticket is appended without URL-encoding.
        /// </summary>
        public Uri GetPublicSignatureUri(string key, string ticket)
        {
            return new Uri(siteUri, $"document/key/{key}/sign?ticket={ticket}");
        }

        /// <summary>
        /// Always labels the data as PNG; the payload is not checked.
        /// </summary>
        public string GetBase64ImageString(string base64data) {
            return "data:image/png;base64,"+base64data;
        }

        /// <summary>
        /// Dashes are stripped from the ticket, e.g. "ab-cd" becomes "s/ab-cd" minus dashes,
        /// "s/abcd", which shortens the link counted against SMSMaxLength.
        /// </summary>
        public Uri GetPublicSignatureSMSUri(string ticket)
        {
            return new Uri(siteUri,  $"s/{ticket.Replace("-", string.Empty)}");
        }

        public Uri GetPublicApprovalUri(string key, string ticket)
        {
            return new Uri(siteUri, $"document/key/{key}/approve?ticket={ticket}");
        }

        public Uri GetPublicObserverUri(string key, string ticket)
        {
            return new Uri(siteUri, $"document/key/{key}/observer?ticket={ticket}");
        }

        /// <summary>
        /// Issues a fresh observer ticket for this document and observer, waits for it, then builds
        /// the link from the document's Key rather than its Id.
        /// </summary>
        public async Task<Uri> GetPublicObserverUriAsync(Document document, Guid observerId, IObserverTicketProvider observerTicketProvider)
        {
            string ticket;
            ticket = await observerTicketProvider.IssueObserverEmailTicketAsync(document.Id, observerId);
            return GetPublicObserverUri(document.Key, ticket);
        }

        /// <summary>
        /// Notification for administrators that a user asked for access; the button targets the
        /// organizations page under the private area.
        /// </summary>
        public string FormatAccessRequest(User user)
        {
            var organizationsAddress = new Uri(privateAreaUri, "/private/sysadmin/organizations");

            var values = new Dictionary<string, HtmlValue>
            {
                [LogoUrlKey] = logoUri,
                ["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "RequestAccessUserInfo"), user.Name, user.EmailAddress),
                ["buttonLink"] = organizationsAddress,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "GrantAccess"),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage"),
            };

            return FormatWithCommonValues("SimpleInfo", values, null, null);
        }

        /// <summary>
        /// With a null subscriptionName the invite names the administration area instead of a
        /// subscription. The claim link is relative to privateAreaUri, e.g.
        /// ".../private/claim-access/{code}".
        /// </summary>
        public override string FormatInvite(Spa.Engine.Entities.Invite<Entities.Subscription, Entities.Agent, Entities.SubscriptionAccess, Api.Authorization.AuthorizationData, Api.Authorization.RootAuthorizationData, Api.EntityTypes, Api.Roles, Api.RootRoles> invite, string subscriptionName)
        {
            // The leading slash makes this resolve from the site root, not from privateAreaUri's
            // path.
            var loginAddress = new Uri(privateAreaUri, "/private/s");
            var linkAddress = new Uri(privateAreaUri, "claim-access/" + invite.ClaimCode);
            var subs = subscriptionName != null ? Labels.TheSubscription + " " + subscriptionName : customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "AdministrationArea");
            // The subscription text and site name are escaped by FormatSafe before entering the
            // localized instructions.
            HtmlValue instructions = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "Instructions"), subs, Config.SiteName);
            var values = new Dictionary<string, HtmlValue>
            {
                ["instructions"] = instructions,
                ["buttonLink"] = linkAddress,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "AcceptInvite"),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage")
            };

            return FormatWithCommonValues("Invite", values);
        }

        /// <summary>
        /// Generic reminder with no recipient or organization settings, so the default theme and
        /// generic greeting are used.
        /// </summary>
        public string FormatPendingDocumentsNotification()
        {
            var documentsPendingAddress = BuildDocumentsUri();

            var message = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "PendingDocumentsText");
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = message,
                ["buttonLink"] = documentsPendingAddress,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewDocuments"),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage")
            };

            return FormatWithCommonValues("SimpleInfo", values);
        }

        /// <summary>
        /// Escaping happens before newlines become &lt;br&gt;, so the inserted tags survive while
        /// any markup in the description stays escaped. The result is rendered directly through
        /// FormatTemplateSafe, without the theme colours, logo or greeting from
        /// FormatWithCommonValues.
        /// </summary>
        public string BuildDescriptionHtml(String description,string title = "")
        {
            var formattedDescription = description.ToSafeHtml().Replace("\n", "<br>");
            var values = new Dictionary<string, HtmlValue>
            {
                [ContentKey] = HtmlValue.BypassSecurityTrust(formattedDescription),
                ["title"] = title
            };

            return FormatTemplateSafe("Description", values);
        }

        /// <summary>
        /// Private-area document links use the document Id, unlike the public ticket links, which
        /// use the document Key.
        /// </summary>
        public Uri BuildPrivateDocumentUri(Document doc)
        {
            return new Uri(siteUri, $"/private/document/{doc.Id}");
        }

        public Uri BuildPrivateSignUri(Document doc)
        {
            return new Uri(siteUri, $"/private/document/{doc.Id}/sign");
        }

        public Uri BuildPrivateApprovalUri(Document doc)
        {
            return new Uri(siteUri, $"/private/document/{doc.Id}/approve");
        }

        public Uri BuildDocumentsUri()
        {
            return new Uri(siteUri, "/private/documents");
        }

        /// <summary>
        /// Picks a localized sentence per batch action type, inserts the escaped signer name, and
        /// greets the recipient by name.
        /// </summary>
        public string FormatBatchNotification(string signerName, DocumentBatchActionTypes actionType, string recipient)
        {
            var documentsPendingAddress = BuildDocumentsUri();

            HtmlValue messageHtmlValue;
            switch (actionType)
            {
                case DocumentBatchActionTypes.BatchSign:
                    messageHtmlValue = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "BatchTextSign"), signerName);
                    break;
                case DocumentBatchActionTypes.BatchApprove:
                    messageHtmlValue = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "BatchTextApprove"), signerName);
                    break;
                case DocumentBatchActionTypes.BatchMove:
                    messageHtmlValue = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "BatchTextMove"), signerName);
                    break;
                case DocumentBatchActionTypes.BatchReject:
                    messageHtmlValue = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "BatchTextRefuse"), signerName);
                    break;
                case DocumentBatchActionTypes.BatchDelete:
                    messageHtmlValue = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "BatchTextDelete"), signerName);
                    break;
                default:
                    // Any action type without a case here stops the mail from being built.
                    throw new NotSupportedException($"Unsupported type: {actionType.GetType()}");
            }

            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = messageHtmlValue,
                ["buttonLink"] = documentsPendingAddress,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewDocuments"),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage")
            };
            // BatchDelete uses the template without a button, although the button values are still
            // supplied in the dictionary.
            string viewType = actionType == DocumentBatchActionTypes.BatchDelete ? "SimpleInfoWithoutButton" : "SimpleInfo";
            return FormatWithCommonValues(viewType, values, recipient);
        }

        /// <summary>
        /// The numeric version id is turned into text by FormatSafe's ToString and escaping before
        /// it is placed into the localized sentence.
        /// </summary>
        public string FormatNewTermOfUse(int termsVersionId, string recipient)
        {
            var message = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "NewTermsOfUseText"), termsVersionId);
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = message,
                ["buttonLink"] = new Uri(privateAreaUri, "terms-of-use"),
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewTermsOfUse"),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage")
            };
            var result = FormatWithCommonValues("SimpleInfo", values, recipient);
            return result;
        }

        /// <summary>
        /// Admin-facing variant: the sentence takes both the updater's name and the version id, in
        /// that argument order.
        /// </summary>
        public string FormatTermsOfUseUpdatedAdminNotification(string updatedByName, string recipientName, int termsVersionId)
        {
            var message = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "TermsOfUseUpdatedAdminText"), updatedByName, termsVersionId);
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = message,
                ["buttonLink"] = new Uri(privateAreaUri, "terms-of-use"),
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewTermsOfUse"),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage")
            };

            return FormatWithCommonValues("SimpleInfo", values, recipientName);
        }

        /// <summary>
        /// Builds raw HTML for a payment block: a centred title, then a two-row table holding a 170
        /// by 170 image and the localized text. The image source is "cid:" plus embeddedContentId,
        /// so it only shows when the mail carries an inline attachment with that content id.
        /// Callers wrap the result as trusted HTML, so the localized title and text go in
        /// unescaped.
        /// </summary>
        private string buildPixContent(string embeddedContentId)
        {
            string message = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "PixPaymentText");
            string pixPaymentTitle = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "PixPaymentTitle");
            var sb = new StringBuilder();
            var center = "style=\"text-align: center;\"";
            var tableAlign = "<table style=\"border-collapse:collapse;border-spacing:0;display:table;padding:0;text-align: center;vertical-align:top;width:100%;\"><tbody>";
            var tableClose = "</tbody></table>";
            var trAlign = "<tr style=\"padding:0;vertical-align:top;\">";
            var closeTrAlign = "</tr>";

            sb.Append($"<h3 {center}>{pixPaymentTitle}:</h3>");
            sb.Append($"{tableAlign}");
            sb.Append($"{trAlign}");
            // max sizes in pixels
            sb.Append($"<img style=\"display: block; margin-left: auto; margin-right: auto;\" src=\"cid:{embeddedContentId}\" alt=\"\" width=\"170\" height=\"170\" />");
            sb.Append($"{closeTrAlign}");
            sb.Append($"{trAlign}");
            sb.Append($"<div style=\"text-align: center; margin-top: 2px\">{message}</div>");
            sb.Append($"{closeTrAlign}");
            sb.Append($"{tableClose}");
            return sb.ToString();
        }

        /// <summary>
        /// isClosed chooses the "Closed" or "Created" family of localized keys, e.g.
        /// "ClosedInvoiceSubject" and "ClosedInvoicePersonalText". The subject is plain text built
        /// with string.Format, while the body uses FormatSafe for escaping.
        /// </summary>
        public (string subject, string body) FormatInvoice(Invoice invoice, NotificationAttachment attachment = null, bool isClosed = true)
        {
            string status = isClosed ? "Closed" : "Created";
            // An invalid Month, such as 0 or 13, makes the DateTime constructor throw; "Y" gives
            // the culture's month-and-year pattern.
            var monthYear = new DateTime(invoice.Year, invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, status + "InvoiceSubject"), monthYear);

            // A missing attachment, or one without EmbeddedImage, keeps the single-text template.
            var isEmbeddedImageInvoice = attachment?.EmbeddedImage ?? false;
            string view = isEmbeddedImageInvoice ? "MultipleInfo" : "SimpleInfo";
            // The two templates name their opening paragraph differently, so the intro key follows
            // the chosen view.
            string introKeyField = view == "SimpleInfo" ? "text" : "intro";

            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage"),
            };

            // Personal subscriptions address the owner by name, and organization subscriptions use
            // the subscription name; Owner must be loaded whenever OwnerId is set.
            if (invoice.Subscription.OwnerId.HasValue)
            {
                values[introKeyField] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, status + "InvoicePersonalText"), invoice.Subscription.Owner.Name, monthYear);
            }
            else
            {
                values[introKeyField] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, status + "InvoiceOrganizationText"), invoice.Subscription.Name, monthYear);
            }

            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewInvoice");
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{invoice.Subscription.Id}/invoices/{invoice.Id}");

            if (isEmbeddedImageInvoice)
            {
                // The attachment's FileName serves as the inline content id the image refers to.
                values[ContentKey]= HtmlValue.BypassSecurityTrust(buildPixContent(attachment.FileName));
            }

            return (subject, FormatWithCommonValues(view, values));
        }

        /// <summary>
        /// Same structure as the closed invoice mail, but always with the single-text template and
        /// no attachment.
        /// </summary>
        public (string subject, string body) FormatSuccessInvoiceCharge(Invoice invoice)
        {
            var monthYear = new DateTime(invoice.Year, invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "SuccessInvoiceCharge"), monthYear);

            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage"),
            };

            if (invoice.Subscription.OwnerId.HasValue)
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "SuccessInvoiceChargePersonalText"), invoice.Subscription.Owner.Name, monthYear);
            }
            else
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "SuccessInvoiceChargeOrganizationText"), invoice.Subscription.Name, monthYear);
            }

            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewInvoice");
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{invoice.Subscription.Id}/invoices/{invoice.Id}");

            return (subject, FormatWithCommonValues("SimpleInfo", values));
        }

        public (string subject, string body) FormatReminderInvoice(Invoice invoice, NotificationAttachment attachment = null)
        {
            var monthYear = new DateTime(invoice.Year, invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            // DueDate must have a value, or Value throws; the "/" in the pattern prints the
            // current culture's date separator.
            var dueDate = invoice.DueDate.Value.ToString("dd/MM/yyyy");
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ReminderInvoice"), monthYear);

            var isEmbeddedImageInvoice = attachment?.EmbeddedImage ?? false;
            string view = isEmbeddedImageInvoice ? "MultipleInfo" : "SimpleInfo";
            string introKeyField = view == "SimpleInfo" ? "text" : "intro";

            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage"),
            };

            if (invoice.Subscription.OwnerId.HasValue)
            {
                // Reminder sentences take a third argument, the due date, after the name and
                // month.
                values[introKeyField] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ReminderInvoicePersonalText"), invoice.Subscription.Owner.Name, monthYear, dueDate);
            }
            else
            {
                values[introKeyField] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ReminderInvoiceOrganizationText"), invoice.Subscription.Name, monthYear, dueDate);
            }

            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewInvoice");
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{invoice.Subscription.Id}/invoices/{invoice.Id}");

            if (isEmbeddedImageInvoice)
            {
                values[ContentKey] = HtmlValue.BypassSecurityTrust(buildPixContent(attachment.FileName));
            }

            return (subject, FormatWithCommonValues(view, values));
        }

        /// <summary>
        /// Mirrors FormatSuccessInvoiceCharge with the failed-charge keys.
        /// </summary>
        public (string subject, string body) FormatFailedInvoiceCharge(Invoice invoice)
        {
            var monthYear = new DateTime(invoice.Year, invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "FailedInvoiceCharge"), monthYear);

            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage"),
            };

            if (invoice.Subscription.OwnerId.HasValue)
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "FailedInvoiceChargePersonalText"), invoice.Subscription.Owner.Name, monthYear);
            }
            else
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "FailedInvoiceChargeOrganizationText"), invoice.Subscription.Name, monthYear);
            }

            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewInvoice");
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{invoice.Subscription.Id}/invoices/{invoice.Id}");

            return (subject, FormatWithCommonValues("SimpleInfo", values));
        }

        /// <summary>
        /// Called when a template is loaded by name. With customization enabled, it first looks for
        /// an asset named "Email-" plus the template name and falls back to the built-in template
        /// when none is returned.
        /// </summary>
        protected override string LoadTemplate(string templateName)
        {
            if (generalConfig.Value.EnableEmailTemplateCustomization)
            {
                // Blocks until the async asset loader finishes; Task.Run starts the load on the
                // thread pool instead of on the caller's context.
                var customTemplateBytes = Task.Run(() => customizableAssetLoader.GetAssetAsync("Email-" + templateName)).GetAwaiter().GetResult();
                // Item1 holds the asset bytes; null means no custom template exists for this name.
                if (customTemplateBytes.Item1 != null) 
                {
                    var theme = Theme.Value;
                    // Custom templates are decoded as UTF-8, and the literal colour codes 0000ff
                    // and ff00ff are replaced, in any letter case, by the theme's primary and
                    // accent colours.
                    return Encoding.UTF8.GetString(customTemplateBytes.Item1).Replace("0000ff", theme.Primary, StringComparison.OrdinalIgnoreCase)
                                                                         .Replace("ff00ff", theme.Accent, StringComparison.OrdinalIgnoreCase);
                }
            }

            return base.LoadTemplate(templateName);
        }

        /// <summary>
        /// Receipt mails link to the receipt's invoice page, reading year, month and subscription
        /// through receipt.Invoice.
        /// </summary>
        public (string subject, string body) FormatReceipt(Receipt receipt)
        {
            var monthYear = new DateTime(receipt.Invoice.Year, receipt.Invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ReceiptIssuedSubject"), monthYear);

            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ContactMessage"),
            };

            if (receipt.Invoice.Subscription.OwnerId.HasValue)
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ReceiptIssuedPersonalText"), receipt.Invoice.Subscription.Owner.Name, monthYear);
            }
            else
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ReceiptIssuedOrganizationText"), receipt.Invoice.Subscription.Name, monthYear);
            }

            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "ViewInvoice");
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{receipt.Invoice.Subscription.Id}/invoices/{receipt.Invoice.Id}");

            return (subject, FormatWithCommonValues("SimpleInfo", values));
        }

        public string BuildActionUrlSubject(string subject, Uri actionUrl)
        {
            return $"{actionUrl}{ActionUrlSubjectSeparator}{subject}";
        }

        /// <summary>
        /// Reverses BuildActionUrlSubject, returning the subject first. Only exactly two non-empty
        /// parts are accepted; a subject that itself contains "||", or an empty subject, yields the
        /// whole input as the subject and a null URL.
        /// </summary>
        public (string subject, string actionUrl) ParseActionUrlSubject(string actionUrlSubject)
        {
            string[] splitted = actionUrlSubject.Split(ActionUrlSubjectSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (splitted.Length == 2)
            {
                return (splitted[1], splitted[0]);
            }
            return (actionUrlSubject, null);
        }

        /// <summary>
        /// Prefixes the configured short site name and ": ", e.g. "Sign: text"; with no short name
        /// the message is returned unchanged.
        /// </summary>
        private string prependShortNameIfExists(string message)
        {
            string shortName = generalConfig.Value.ShortSiteName;
            if (string.IsNullOrEmpty(shortName))
            {
                return message;
            }

            return shortName + ": " + message;
        }

        /// <summary>
        /// Fits the document name into the SMS budget. The localized message takes the name as {0}
        /// and the link as {1}.
        /// </summary>
        public string FormatPendingSignatureSMS(string documentName, string ticket)
        {
            string message = prependShortNameIfExists(customLocalizerService.GetOrDefault(CustomLocalizers.MailFormatter, "PendingSignatureTextSMS"));

            var signUrl = this.GetPublicSignatureSMSUri(ticket).ToString();
            // Formats with an empty name first to measure the fixed text plus link; limitSMS is
            // what remains of the 160 characters, clamped at zero.
            var text = string.Format(message, string.Empty, signUrl);
            var limitSMS = Math.Max(0, SMSMaxLength - text.Length);

            // Diacritics are removed and the name normalised before measuring, so the length
            // checked is the length sent.
            documentName = documentName.RemoveDiacritics().NormalizeForSMS();
            // Trace with limitSMS 20 and a 30-character name: it is cut to 20, then to 17 plus
            // "...", keeping 20 in total. With a limit of 4 it is cut to 4 without dots, and with
            // a limit of 0 the name becomes empty.
            if (documentName.Length > limitSMS)
            {
                documentName = documentName.Substring(0, limitSMS);
                if (documentName.Length >= 6)
                {
                    documentName = $"{documentName.Substring(0, documentName.Length - 3)}...";
                }
            }

            return string.Format(message, documentName, signUrl);
        }

        /// <summary>
        /// Rendered directly with plain string values, without the common theme values.
        /// </summary>
        public string BuildUnsubscribeHtml(string url, string text)
        {
            var values = new Dictionary<string, string>
            {
                ["url"] = url,
                ["text"] = text
            };

            return FormatTemplateSafe("Unsubscribe", values);
        }

        /// <summary>
        /// Escapes HTML characters for each element in args and then interpolates it into the format string.
        /// Mark the format string as safe HTML by returning an HtmlValue.
        /// </summary>
        /// <param name="format">Format string (can contain arguments like {0}).</param>
        /// <param name="args">The interpolation arguments.</param>
        public HtmlValue FormatSafe(string format, params object[] args)
        {
            // A null or empty pattern is rejected before any formatting.
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentException("Format string cannot be null or empty.", nameof(format));
            }

            // With no arguments the pattern is returned as trusted HTML without running
            // string.Format, so braces in it are left as written.
            if (args == null || args.Length == 0)
            {
                return HtmlValue.BypassSecurityTrust(format);
            }

            // Convert each object to its ToString and escape HTML characters.
            string[] escaped = args.Select(a => a?.ToString().ToSafeHtml()).ToArray();

            // Interpolate the arguments into the format string, marking the interpolation result as safe.
            return HtmlValue.BypassSecurityTrust(string.Format(format, escaped.Cast<object>().ToArray()));
        }
    }
}
