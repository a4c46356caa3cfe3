/*
 * Builds the localized HTML email bodies, subjects, SMS texts and site links for the signing
 * site's notifications, on top of the engine's generic mail formatter. Most public Format methods
 * fill a dictionary of template values, usually text, button link, button message and contact
 * message. They then hand it to FormatWithCommonValues, which adds organization mail settings or
 * theme defaults and a greeting before rendering the named template. Localized format strings come
 * from customLocalizerService, and their dynamic arguments pass through FormatSafe. Links are
 * resolved against siteUri and privateAreaUri, which the constructor builds once. LoadTemplate
 * prefers a customized template asset when customization is enabled in configuration.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Organizations;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using System.Text;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.Extensions.Localization;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Configuration;
using System.Text.RegularExpressions;

namespace Melsano.Signer.Site.Services
{
    public class MailFormatter : EngineMailFormatter<Subscription, Agent, SubscriptionAccess, AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>
    {
        /// <summary>
        /// Template value keys that FormatWithCommonValues writes on every call, overwriting
        /// whatever the caller put under the same names.
        /// </summary>
        private const string ThemeColorKey = "ThemeColor";
        private const string ThemeLinkColorKey = "ThemeLinkColor";
        private const string AccentColorKey = "AccentColor";
        private const string ButtonTextColorKey = "ButtonTextColor";
        private const string LogoUrlKey = "logoUrl";
        private const string SupportEmailKey = "supportEmail";
        private const string ExtraContentKey = "organizationExtraContent";
        /// <summary>
        /// Joins an action URL and a subject into one string in BuildActionUrlSubject, and is the
        /// split token in ParseActionUrlSubject, so a subject that contains it cannot be parsed
        /// back.
        /// </summary>
        private const string ActionUrlSubjectSeparator = "||";
        /// <summary>
        /// Character budget for the whole SMS in FormatPendingSignatureSMS; the document name gets
        /// whatever the fixed text and link leave over.
        /// </summary>
        private const int SMSMaxLength = 160;

        /// <summary>
        /// Template key for an HTML block; FormatWithCommonValues rewrites a {{ThemeLinkColor}}
        /// token inside it, and the invoice and description builders fill it.
        /// </summary>
        public const string ContentKey = "content";
        /// <summary>
        /// Base for every public link; relative paths without a leading slash resolve under its
        /// path, while paths starting with "/" replace its path entirely.
        /// </summary>
        private readonly Uri siteUri;
        /// <summary>
        /// Always the site root plus "/private/"; the trailing slash lets relative paths such as
        /// "organizations/{id}" resolve beneath it.
        /// </summary>
        private readonly Uri privateAreaUri;
        /// <summary>
        /// Default logo link, used whenever the organization settings give no logo URL.
        /// </summary>
        private readonly Uri logoUri;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly IOptions<AppGeneralConfig> generalConfig;
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        private readonly CustomLocalizerService customLocalizerService;

        public MailFormatter(
            IOptions<GeneralConfig> configAccessor,
            IOptions<LabelsConfig> labelsAccessor,
            IResourceLoader resourceLoader,
            IStringLocalizerHelper stringLocalizerHelper,
            IThemeProvider themeProvider,
            IdentifierHandlerProvider identifierHandlerProvider,
            IOptions<AppGeneralConfig> generalConfig,
            ICustomizableAssetLoader customizableAssetLoader,
            CustomLocalizerService customLocalizerService,
            ApplicationManager applicationManager) : base(configAccessor,
                labelsAccessor,
                resourceLoader,
                themeProvider,
                stringLocalizerHelper,
                applicationManager)
        {
            // new Uri(string) throws during construction if SiteUrl is null, relative or
            // malformed, so a bad configuration fails when the formatter is created rather than
            // when a mail is sent.
            this.siteUri = new Uri(this.Config.SiteUrl);
            // The leading slash in "/private/" makes this path absolute, so any path already
            // present in SiteUrl is dropped.
            this.privateAreaUri = new Uri(this.siteUri, "/private/");
            this.logoUri = new Uri(this.siteUri, "/theme-assets/light-logo");
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.generalConfig = generalConfig;
            this.customizableAssetLoader = customizableAssetLoader;
            this.customLocalizerService = customLocalizerService;
        }

        /// <summary>
        /// Mutates the caller's dictionary in place, then renders it. Each mailSettings value
        /// replaces the theme or configuration default only when it is non-null, and a null
        /// mailSettings gives every default. Callers must not expect their own values under the
        /// theme, logo, support or greeting keys to survive.
        /// </summary>
        public string FormatWithCommonValues(string templateName, Dictionary<string, HtmlValue> values, string recipientName = null, OrganizationMailSettingsModel mailSettings = null)
        {
            values[ThemeColorKey] = mailSettings?.ThemeColor ?? Theme.Value.Primary;
            values[ThemeLinkColorKey] = mailSettings?.ThemeLinkColor ?? Theme.Value.Primary;
            values[AccentColorKey] = mailSettings?.ButtonBackgroundColor ?? Theme.Value.Accent;
            // Without settings the button text color is the literal "fff", with no leading hash.
            values[ButtonTextColorKey] = mailSettings?.ButtonTextColor ?? "fff";
            values[SupportEmailKey] = mailSettings?.SupportEmailAddress ?? this.Config.SupportEmailAddress;
            // Extra content is prefixed with two line breaks only when present; an empty or null
            // value gives an empty string, so the template slot renders nothing.
            values[ExtraContentKey] = String.IsNullOrEmpty(mailSettings?.EmailExtraContent)
                                        ? ""
                                        : HtmlValue.FromInterpolated($"<br><br>{mailSettings.EmailExtraContent}");
            // A relative LogoUrl is resolved against siteUri. An absolute LogoUrl stays as given,
            // because the Uri(base, relative) constructor keeps an absolute second argument.
            values[LogoUrlKey] = String.IsNullOrEmpty(mailSettings?.LogoUrl) ? logoUri : new Uri(siteUri, mailSettings.LogoUrl);
            // A null, empty or whitespace-only name gives the generic greeting. Otherwise the name
            // is inserted into the user greeting through FormatSafe, so the name is converted
            // while the localized text is not.
            values["greetings"] = String.IsNullOrWhiteSpace(recipientName) ? customLocalizerService.GetOrDefault(CustomLocalizers.Greetings) : FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.GreetingsUser), recipientName);

            // The regex only checks whether any {{...}} token exists, but only {{ThemeLinkColor}}
            // is replaced. Other tokens stay in the content as written.
            if (values.ContainsKey(ContentKey) && Regex.Match(values[ContentKey].EncodedValue, @"\{\{(.+?)\}\}").Success)
            {
                // Runs after ThemeLinkColorKey is set above, so the token takes the organization
                // color or Theme.Value.Primary. For example, a settings value of "0a0" turns
                // {{ThemeLinkColor}} into 0a0. The result is wrapped again with
                // BypassSecurityTrust, so the content is used as-is.
                values[ContentKey] = HtmlValue.BypassSecurityTrust(values[ContentKey].EncodedValue.Replace("{{ThemeLinkColor}}", values[ThemeLinkColorKey].EncodedValue));
            }

            return FormatTemplateSafe(templateName, values);
        }

        /// <summary>
        /// Returns a null subject, or any subject when there is no prefix, unchanged. Otherwise it
        /// joins the prefix and the subject with one space: prefix "[Org]" and subject "Invoice"
        /// give "[Org] Invoice".
        /// </summary>
        public string FormatSubjectWithOrganizationSettings(string subject, OrganizationMailSettingsModel mailSettings = null)
        {
            if (subject == null || String.IsNullOrEmpty(mailSettings?.EmailSubjectPrefix)) return subject;
            return $"{mailSettings.EmailSubjectPrefix} {subject}";
        }

        /// <summary>
        /// Pairs the rendered body and the prefixed subject; both read the same mailSettings, so
        /// one organization's settings apply to both.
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
        /// key and ticket are concatenated into the relative path and query without any encoding,
        /// and the relative path resolves under siteUri's path.
        /// </summary>
        public Uri GetPublicSignatureUri(string key, string ticket)
        {
            return new Uri(siteUri, String.Concat("document/key/", key, "/sign?ticket=", ticket));
        }
        public Uri GetCentralizedSignatureUri(string key, string ticket)
        {
            return new Uri(siteUri, String.Concat("document/key/", key, "/centralized?ticket=", ticket));
        }
        public Uri GetCentralizedGroupSignatureUri(string ticket)
        {
            return new Uri(siteUri, String.Concat("document-group/centralized?ticket=", ticket));
        }
        public Uri AppendCulture(Uri uri, NotificationLanguage? language)
        {
            if (!language.HasValue) return uri;
            // The enum name is lowercased before being passed to AddOrSetQueryParam as the culture
            // query parameter; a null language returns the same Uri instance untouched.
            return uri.AddOrSetQueryParam("culture", language.Value.ToString().ToLowerInvariant());
        }

        public string GetBase64ImageString(string base64data)
        {
            // Only prefixes the data-URI header, always declaring PNG; base64data is not checked.
            return "data:image/png;base64," + base64data;
        }
        public Uri GetPublicSignatureSMSUri(string ticket)
        {
            // Hyphens are removed from the ticket to shorten the SMS link: a ticket "ab-cd-ef"
            // gives the path "s/abcdef".
            return new Uri(siteUri, String.Concat("s/", ticket.Replace("-", String.Empty)));
        }
        public Uri GetPublicApprovalUri(string key, string ticket)
        {
            return new Uri(siteUri, "document/key/" + key + "/approve?ticket=" + ticket);
        }
        public Uri GetPublicObserverUri(string key, string ticket)
        {
            return new Uri(siteUri, "document/key/" + key + "/observer?ticket=" + ticket);
        }
        /// <summary>
        /// Issues a fresh observer ticket for the document and observer first, then builds the link
        /// from the document's Key, not its Id.
        /// </summary>
        public async Task<Uri> GetPublicObserverUriAsync(Document document, Guid observerId, IObserverTicketProvider observerTicketProvider)
        {
            var ticket = await observerTicketProvider.IssueObserverEmailTicketAsync(document.Id, observerId);
            return GetPublicObserverUri(document.Key, ticket);
        }

        public string FormatAccessRequest(User user)
        {
            // The leading slash replaces privateAreaUri's path, so this resolves to
            // /private/sysadmin/organizations at the site root rather than nesting "/private"
            // twice.
            var buttonLink = new Uri(privateAreaUri, "/private/sysadmin/organizations");
            var values = new Dictionary<string, HtmlValue>
            {
                [LogoUrlKey] = logoUri,
                ["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.RequestAccessUserInfo), user.Name, user.EmailAddress),
                ["buttonLink"] = buttonLink,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.GrantAccess),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            // Called without mail settings, so the logo set above is overwritten with the same
            // default logoUri, and the theme defaults apply.
            return FormatWithCommonValues("SimpleInfo", values);
        }

        public override string FormatInvite(Invite<Subscription, Agent, SubscriptionAccess, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles> invite, string subscriptionName)
        {
            var buttonLink = new Uri(privateAreaUri, "/private/s");
            // Relative path, so it resolves to /private/claim-access/{ClaimCode}; this URL, not
            // buttonLink, is placed in the template.
            var inviteUrl = new Uri(privateAreaUri, "claim-access/" + invite.ClaimCode);
            // A null subscriptionName switches to the localized administration-area label. A
            // non-null name, even an empty one, gives "{TheSubscription label} {name}".
            var entityType = subscriptionName != null ? $"{Labels.TheSubscription} {subscriptionName}" : customLocalizerService.GetOrDefault(CustomLocalizers.AdministrationArea);
            // FormatSafe converts the entity label and site name before inserting them into the
            // localized instructions.
            var instructions = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.Instructions), entityType, Config.SiteName);

            var values = new Dictionary<string, HtmlValue>
            {
                ["instructions"] = instructions,
                ["buttonLink"] = inviteUrl,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.AcceptInvite),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            return FormatWithCommonValues("Invite", values);
        }

        public string FormatPendingDocumentsNotification()
        {
            var documentsUri = BuildDocumentsUri();
            var text = customLocalizerService.GetOrDefault(CustomLocalizers.PendingDocumentsText);
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = text,
                ["buttonLink"] = documentsUri,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewDocuments),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            return FormatWithCommonValues("SimpleInfo", values);
        }


        /// <summary>
        /// Renders the "Description" template directly, not through FormatWithCommonValues, so no
        /// theme, logo or greeting values are added. The title defaults to an empty string.
        /// </summary>
        public string BuildDescriptionHtml(string description, string title = "")
        {
            // The description is converted first and newlines become <br> afterwards. That order
            // keeps the inserted tags from being converted, which is why the result can be wrapped
            // with BypassSecurityTrust.
            var htmlDesc = JamesFormatter.ToSafeHtml(description)
                .Replace("\n", "<br>");
            var values = new Dictionary<string, HtmlValue>
            {
                [MailFormatter.ContentKey] = HtmlValue.BypassSecurityTrust(htmlDesc),
                ["title"] = title
            };
            return FormatTemplateSafe("Description", values);
        }

        public Uri BuildPrivateDocumentUri(Document doc)
        {
            // Leading slash, so the link is always /private/document/{Id} at the site root,
            // whatever path SiteUrl has.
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
        public string FormatBatchNotification(string signerName, DocumentBatchActionTypes actionType, string recipient)
        {
            var documentsUri = BuildDocumentsUri();
            // Each batch action picks its own localized sentence with the signer's name inserted.
            // Any enum value not listed throws NotSupportedException before any template work is
            // done.
            var text = actionType switch
            {
                DocumentBatchActionTypes.Sign => FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.BatchTextSign), signerName),
                DocumentBatchActionTypes.Approve => FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.BatchTextApprove), signerName),
                DocumentBatchActionTypes.Move => FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.BatchTextMove), signerName),
                DocumentBatchActionTypes.Refuse => FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.BatchTextRefuse), signerName),
                DocumentBatchActionTypes.Delete => FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.BatchTextDelete), signerName),
                _ => throw new NotSupportedException($"Unsupported type: {actionType.GetType()}")
            };
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = text,
                ["buttonLink"] = documentsUri,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewDocuments),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            // Delete mails use a template variant without a button; the button values are still
            // placed in the dictionary either way.
            var template = actionType == DocumentBatchActionTypes.Delete ? "SimpleInfoWithoutButton" : "SimpleInfo";
            // Passing the recipient switches the greeting to the personalized form unless the name
            // is blank.
            return FormatWithCommonValues(template, values, recipientName: recipient);
        }

        public (string subject,string message) FormatWebhookSuspended(Guid subscriptionId, string organizationName, string webhookUrl, int maxFailuresPerHour, string suspendedUntil)
        {
            // The subject uses plain string.Format, not FormatSafe, so the organization name goes
            // into the subject text without HTML conversion.
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.WebhookSuspendedSubject), organizationName);
            // A limit of exactly one failure per hour selects a separate localized text so the
            // wording can be singular.
            var localizerKey = maxFailuresPerHour == 1 ? CustomLocalizers.WebhookSuspendedTextOneFailure : CustomLocalizers.WebhookSuspendedText;
            var text = FormatSafe(customLocalizerService.GetOrDefault(localizerKey), organizationName, webhookUrl, maxFailuresPerHour, suspendedUntil);
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = text,
                ["buttonLink"] = new Uri(privateAreaUri, $"organizations/{subscriptionId}"),
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewWebhooks),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            return (subject, FormatWithCommonValues("SimpleInfo", values));
        }

        public (string subject, string message) FormatWebhookUnavailable(Guid subscriptionId, string organizationName, string webhookUrl, int hours, string unavailableSince, bool paused)
        {
            // The prefix picks a family of localizer keys. paused true reads
            // "WebhookUnavailablePausedSubject" and "WebhookUnavailablePausedText", and false
            // reads "WebhookUnavailableSubject" and "WebhookUnavailableText".
            var prefix = paused ? "WebhookUnavailablePaused" : "WebhookUnavailable";
            // The subject format receives the organization name as {0} and the hour count as {1}.
            var subject = string.Format(customLocalizerService.GetOrDefault(prefix + "Subject"), organizationName, hours);
            var text = FormatSafe(customLocalizerService.GetOrDefault(prefix + "Text"), organizationName, webhookUrl, hours, unavailableSince);
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = text,
                ["buttonLink"] = new Uri(privateAreaUri, $"organizations/{subscriptionId}"),
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewWebhooks),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            return (subject, FormatWithCommonValues("SimpleInfo", values));
        }

        public string FormatNewTermOfUse(int termsVersionId, string recipient)
        {
            // The terms version id is the only argument inserted into the localized text; the
            // button always links to /private/terms-of-use.
            var text = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.NewTermsOfUseText), termsVersionId);
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = text,
                ["buttonLink"] = new Uri(privateAreaUri, $"terms-of-use"),
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewTermsOfUse),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            return FormatWithCommonValues("SimpleInfo", values, recipientName: recipient);
        }

        public string FormatTermsOfUseUpdatedAdminNotification(string updatedByName, string recipientName, int termsVersionId)
        {
            // The admin variant inserts who made the update and the version id, and greets the
            // admin by recipientName.
            var text = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.TermsOfUseUpdatedAdminText), updatedByName, termsVersionId);
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = text,
                ["buttonLink"] = new Uri(privateAreaUri, $"terms-of-use"),
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewTermsOfUse),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            return FormatWithCommonValues("SimpleInfo", values, recipientName: recipientName);
        }

        /// <summary>
        /// Recomputed on each read as the site name followed by the host in parentheses, for
        /// example "Signer (signer.local)", so notices show which instance they concern.
        /// </summary>
        private string instanceLabel
        {
            get
            {
                return $"{Config.SiteName} ({siteUri.Host})";
            }
        }

        /// <summary>
        /// Converts the date to the configured default time zone. It then prints it with the
        /// current culture's general short pattern and the offset, such as "(UTC-03:00)" for an
        /// offset of minus three hours.
        /// </summary>
        string formatInstanceDate(DateTimeOffset date)
        {
            var localDate = TimeZoneInfo.ConvertTime(date, Config.GetDefaultTimeZoneInfo());
            return $"{localDate:g} (UTC{localDate:zzz})";
        }


        public string FormatInstanceSignatureCertificateExpirationNotification(InstanceSignatureCertificateAuditInfo certificate, int daysRemaining, bool isExpired)
        {
            // Expired and expiring notices use different localized texts. Only the expiring one
            // takes daysRemaining, as its third argument, so the two texts number their
            // placeholders differently.
            var text = isExpired
                ? FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.InstanceSignatureCertificateExpiredText), instanceLabel, formatInstanceDate(certificate.ValidityEnd), certificate.Subject, certificate.Thumbprint)
                : FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.InstanceSignatureCertificateExpiringText), instanceLabel, formatInstanceDate(certificate.ValidityEnd), daysRemaining, certificate.Subject, certificate.Thumbprint);
            return formatInstanceSignatureCertificateNotice(text);
        }

        /// <summary>
        /// Carries only the instance label, with no certificate details.
        /// </summary>
        public string FormatInstanceSignatureCertificateUnusableNotification()
        {
            return formatInstanceSignatureCertificateNotice(
                FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.InstanceSignatureCertificateUnusableText), instanceLabel)
            );
        }

        public string FormatInstanceSignatureCertificateChangedNotification(InstanceSignatureCertificateChange change)
        {
            // A missing or empty agent name is replaced by a localized "unknown agent" label.
            var actor = string.IsNullOrEmpty(change.AgentName)
                ? customLocalizerService.GetOrDefault(CustomLocalizers.InstanceSignatureCertificateUnknownAgent)
                : change.AgentName;
            // The localizer key is built from the enum name: Kind Removed reads
            // "InstanceSignatureCertificateRemovedText". A new kind needs a matching localized
            // entry.
            var textKey = $"InstanceSignatureCertificate{change.Kind}Text";
            // Removed passes only label, actor and date. ModeChanged adds the localized name of
            // the new mode. Every other kind reads change.Certificate, so the certificate must be
            // set for those kinds.
            var text = change.Kind switch
            {
                InstanceSignatureCertificateChangeKinds.Removed => FormatSafe(
                    customLocalizerService.GetOrDefault(textKey), instanceLabel, actor, formatInstanceDate(change.Date)
                ),
                InstanceSignatureCertificateChangeKinds.ModeChanged => FormatSafe(
                    customLocalizerService.GetOrDefault(textKey), instanceLabel, actor, formatInstanceDate(change.Date), customLocalizerService.GetOrDefault($"ElectronicSignatureMode{change.Mode}")
                ),
                _ => FormatSafe(
                    customLocalizerService.GetOrDefault(textKey),
                    instanceLabel,
                    actor,
                    formatInstanceDate(change.Date),
                    change.Certificate.Subject,
                    change.Certificate.Thumbprint,
                    formatInstanceDate(change.Certificate.ValidityEnd)
                )
            };
            return formatInstanceSignatureCertificateNotice(text);
        }

        /// <summary>
        /// Shared tail of every instance certificate notice: same button to the sysadmin
        /// certificate page, rendered with default theme values because no mail settings are
        /// passed.
        /// </summary>
        private string formatInstanceSignatureCertificateNotice(HtmlValue text)
        {
            var buttonLink = new Uri(privateAreaUri, "/private/sysadmin/instance-signature-certificate");
            var values = new Dictionary<string, HtmlValue>
            {
                ["text"] = text,
                ["buttonLink"] = buttonLink,
                ["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewInstanceSignatureCertificate),
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            return FormatWithCommonValues("SimpleInfo", values);
        }

        /// <summary>
        /// Builds the HTML block for the embedded payment image. The image src is "cid:" plus the
        /// given id, so the id must match the Content-ID of the attachment sent with the mail. The
        /// localized title and text are inserted into the markup without conversion.
        /// </summary>
        private string buildPixContent(string embeddedContentId)
        {
            const string pixPaymentText = "PixPaymentText";
            const string pixPaymentTitle = "PixPaymentTitle";
            var pixPaymentContent = customLocalizerService.GetOrDefault(pixPaymentText);
            var pixPaymentTitleContent = customLocalizerService.GetOrDefault(pixPaymentTitle);

            var content = new StringBuilder();
            var textCenter = "style=\"text-align: center;\"";
            var startTbody = "<table style=\"border-collapse:collapse;border-spacing:0;display:table;padding:0;text-align: center;vertical-align:top;width:100%;\"><tbody>";
            var endTbody = "</tbody></table>";
            var startTrow = "<tr style=\"padding:0;vertical-align:top;\">";
            var endTrow = "</tr>";

            content.Append($"<h3 {textCenter}>{pixPaymentTitleContent}:</h3>");
            content.Append($"{startTbody}");
            content.Append($"{startTrow}");
            // Fixed 170 by 170 size, centered with auto margins.
            content.Append($"<img style=\"display: block; margin-left: auto; margin-right: auto;\" src=\"cid:{embeddedContentId}\" alt=\"\" width=\"170\" height=\"170\" />");
            content.Append(endTrow);
            content.Append(startTrow);
            content.Append($"<div style=\"text-align: center; margin-top: 2px\">{pixPaymentContent}</div>");
            content.Append(endTrow);
            content.Append(endTbody);
            return content.ToString();
        }
        /// <summary>
        /// isClosed chooses the "Closed" or "Created" family of localizer keys, such as
        /// "ClosedInvoiceSubject" and "CreatedInvoicePersonalText". An attachment flagged as an
        /// embedded image switches the mail to a template that also shows the payment block.
        /// </summary>
        public (string subject, string message) FormatInvoice(Invoice invoice, NotificationAttachment attachment = null, bool isClosed = true)
        {
            var status = isClosed ? "Closed" : "Created";
            // The month and year of the invoice are formatted with the current culture's
            // year-month pattern, then passed to FirstLetterUppercase for the subject and body.
            var yearMonthDate = new DateTime(invoice.Year, invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            var subject = string.Format(customLocalizerService.GetOrDefault(status + "InvoiceSubject"), yearMonthDate);

            var embbedImage = attachment?.EmbeddedImage ?? false;
            var template = embbedImage ? "MultipleInfo" : "SimpleInfo";
            // The two templates name their main text slot differently: "text" in SimpleInfo and
            // "intro" in MultipleInfo.
            var templateVariableText = template == "SimpleInfo" ? "text" : "intro";
            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            // A subscription with an owner is treated as personal and addressed by the owner's
            // name, so Owner must be loaded when OwnerId has a value. Otherwise the subscription
            // name is used.
            if (invoice.Subscription.OwnerId.HasValue)
            {
                values[templateVariableText] = FormatSafe(customLocalizerService.GetOrDefault(status + "InvoicePersonalText"), invoice.Subscription.Owner.Name, yearMonthDate);
            }
            else
            {
                values[templateVariableText] = FormatSafe(customLocalizerService.GetOrDefault(status + "InvoiceOrganizationText"), invoice.Subscription.Name, yearMonthDate);
            }
            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewInvoice);
            // Relative path, so the button opens
            // /private/organizations/{subscriptionId}/invoices/{invoiceId}.
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{invoice.Subscription.Id}/invoices/{invoice.Id}");

            if (embbedImage)
            {
                // The attachment's FileName is used as the embedded content id inside the image's
                // cid link.
                values[MailFormatter.ContentKey] = HtmlValue.BypassSecurityTrust(buildPixContent(attachment.FileName));
            }

            return (subject, FormatWithCommonValues(template, values));
        }

        public (string subject, string message) FormatSuccessInvoiceCharge(Invoice invoice)
        {
            // Same month-year label and owner-or-organization choice as FormatInvoice, but always
            // the plain SimpleInfo template with no payment block.
            var yearMonthDate = new DateTime(invoice.Year, invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.SuccessInvoiceCharge), yearMonthDate);
            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            if (invoice.Subscription.OwnerId.HasValue)
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.SuccessInvoiceChargePersonalText), invoice.Subscription.Owner.Name, yearMonthDate);
            }
            else
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.SuccessInvoiceChargeOrganizationText), invoice.Subscription.Name, yearMonthDate);
            }
            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewInvoice);
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{invoice.Subscription.Id}/invoices/{invoice.Id}");
            return (subject, FormatWithCommonValues("SimpleInfo", values));
        }

        public (string subject, string message) FormatReminderInvoice(Invoice invoice, NotificationAttachment attachment = null)
        {
            var yearMonthDate = new DateTime(invoice.Year, invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            // DueDate.Value throws InvalidOperationException when the invoice has no due date, so
            // reminders need one. The date is always printed as dd/MM/yyyy, whatever the culture.
            var dueDate = invoice.DueDate.Value.ToString("dd/MM/yyyy");
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.ReminderInvoice), yearMonthDate);

            var embbedImage = attachment?.EmbeddedImage ?? false;
            var template = embbedImage ? "MultipleInfo" : "SimpleInfo";
            var templateVariableText = template == "SimpleInfo" ? "text" : "intro";
            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            if (invoice.Subscription.OwnerId.HasValue)
            {
                // Personal and organization reminders both receive the name, the month-year label
                // and the due date, in that order.
                values[templateVariableText] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.ReminderInvoicePersonalText), invoice.Subscription.Owner.Name, yearMonthDate, dueDate);
            }
            else
            {
                values[templateVariableText] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.ReminderInvoiceOrganizationText), invoice.Subscription.Name, yearMonthDate, dueDate);
            }
            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewInvoice);
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{invoice.Subscription.Id}/invoices/{invoice.Id}");

            if (embbedImage)
            {
                values[MailFormatter.ContentKey] = HtmlValue.BypassSecurityTrust(buildPixContent(attachment.FileName));
            }

            return (subject, FormatWithCommonValues(template, values));
        }

        public (string subject, string message) FormatFailedInvoiceCharge(Invoice invoice)
        {
            // Mirrors FormatSuccessInvoiceCharge with the failed-charge subject and texts.
            var yearMonthDate = new DateTime(invoice.Year, invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.FailedInvoiceCharge), yearMonthDate);
            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            if (invoice.Subscription.OwnerId.HasValue)
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.FailedInvoiceChargePersonalText), invoice.Subscription.Owner.Name, yearMonthDate);
            }
            else
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.FailedInvoiceChargeOrganizationText), invoice.Subscription.Name, yearMonthDate);
            }
            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewInvoice);
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{invoice.Subscription.Id}/invoices/{invoice.Id}");
            return (subject, FormatWithCommonValues("SimpleInfo", values));
        }

        /// <summary>
        /// The asset lookup is async but this override is synchronous, so it blocks on a Task.Run
        /// wrapper until the asset returns. A null Content, or disabled customization, falls back
        /// to the base template loader.
        /// </summary>
        protected override string LoadTemplate(string templateName)
        {
            if (generalConfig.Value.EnableEmailTemplateCustomization)
            {
                var templateContent = Task.Run(() =>
                {
                    return customizableAssetLoader.GetAssetAsync("Email-" + templateName);
                }).GetAwaiter().GetResult();

                if (templateContent.Content != null)
                {
                    var theme = Theme.Value;
                    // The asset bytes are decoded as UTF-8. Every case-insensitive occurrence of
                    // 0000ff is replaced with the theme's Primary value and ff00ff with its Accent
                    // value, before FormatTemplateSafe fills in the values.
                    return Encoding.UTF8
                                .GetString(templateContent.Content)
                                .Replace("0000ff", theme.Primary, StringComparison.OrdinalIgnoreCase)
                                .Replace("ff00ff", theme.Accent, StringComparison.OrdinalIgnoreCase);
                }
            }

            return base.LoadTemplate(templateName);
        }

        public (string subject, string message) FormatReceipt(Receipt receipt)
        {
            // Receipts take their month-year label, owner check and button link from the receipt's
            // invoice.
            var yearMonthDate = new DateTime(receipt.Invoice.Year, receipt.Invoice.Month, 1).ToString("Y").FirstLetterUppercase();
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.ReceiptIssuedSubject), yearMonthDate);
            var values = new Dictionary<string, HtmlValue>
            {
                ["contactMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ContactMessage)
            };
            if (receipt.Invoice.Subscription.OwnerId.HasValue)
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.ReceiptIssuedPersonalText), receipt.Invoice.Subscription.Owner.Name, yearMonthDate);
            }
            else
            {
                values["text"] = FormatSafe(customLocalizerService.GetOrDefault(CustomLocalizers.ReceiptIssuedOrganizationText), receipt.Invoice.Subscription.Name, yearMonthDate);
            }
            values["buttonMessage"] = customLocalizerService.GetOrDefault(CustomLocalizers.ViewInvoice);
            values["buttonLink"] = new Uri(privateAreaUri, $"organizations/{receipt.Invoice.Subscription.Id}/invoices/{receipt.Invoice.Id}");
            return (subject, FormatWithCommonValues("SimpleInfo", values));
        }

        public string BuildActionUrlSubject(string subject, Uri actionUrl)
        {
            // Produces "{url}||{subject}"; ParseActionUrlSubject reverses it.
            return $"{actionUrl}{ActionUrlSubjectSeparator}{subject}";
        }

        public (string subject, string actionUrl) ParseActionUrlSubject(string actionUrlSubject)
        {
            // RemoveEmptyEntries drops empty pieces. Exactly two pieces give (subject, url), as
            // "u||s" gives ("s", "u"). Any other count, such as an empty subject or a subject
            // containing "||", returns the whole input as subject and a null URL.
            var parts = actionUrlSubject.Split(ActionUrlSubjectSeparator, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 ? (parts[1], parts[0]) : (actionUrlSubject, null);
        }

        /// <summary>
        /// A configured short site name is prefixed with ": "; a null or empty one leaves the
        /// message unchanged.
        /// </summary>
        private string prependShortNameIfExists(string message)
        {
            var shortSiteName = generalConfig.Value.ShortSiteName;
            if (string.IsNullOrEmpty(shortSiteName)) return message;
            return shortSiteName + ": " + message;
        }

        /// <summary>
        /// The localized text takes the document name as {0} and the link as {1}. The fixed part is
        /// measured by formatting with an empty name, and the name gets at most what is left of the
        /// 160 characters.
        /// </summary>
        public string FormatPendingSignatureSMS(string documentName, string ticket)
        {
            var message = prependShortNameIfExists(customLocalizerService.GetOrDefault(CustomLocalizers.PendingSignatureTextSMS));
            var docUri = GetPublicSignatureSMSUri(ticket).ToString();
            var baseMessage = string.Format(message, String.Empty, docUri);
            // Clamped at zero, so a fixed part already over 160 characters gives a remaining
            // budget of 0 and an empty name.
            var remainingChars = Math.Max(0, SMSMaxLength - baseMessage.Length);
            // Diacritics are removed and the name normalized before measuring, so the length check
            // applies to the text actually sent.
            documentName = documentName.RemoveDiacritics().NormalizeForSMS();

            // Example: a 140-character fixed part leaves 20. A 30-character name is cut to 20,
            // then its last three characters become "...", giving 17 characters plus the ellipsis.
            // A budget under 6 cuts the name with no ellipsis.
            if (documentName.Length > remainingChars)
            {
                documentName = documentName.Substring(0, remainingChars);
                if (documentName.Length >= 6)
                {
                    documentName = documentName.Substring(0, documentName.Length-3) + "...";
                }
            }
            return string.Format(message, documentName, docUri);
        }

        /// <summary>
        /// The URL and text go into the template as plain strings, without FormatSafe.
        /// </summary>
        public string BuildUnsubscribeHtml(string url, string text)
        {
            var values = new Dictionary<string, HtmlValue> {
                ["url"] = url,
                ["text"] = text
            };
            return FormatTemplateSafe("Unsubscribe", values);
        }

        /// <summary>
        /// Trusts the format string and converts only the arguments, so the localized markup
        /// survives while inserted values do not add markup. A null or empty format throws
        /// ArgumentException.
        /// </summary>
        public HtmlValue FormatSafe(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentException("Format string cannot be null or empty.", nameof(format));
            }

            if (args == null || args.Length == 0)
            {
                // With no arguments the format is returned as-is, so braces in it are not treated
                // as placeholders and no FormatException can occur.
                return HtmlValue.BypassSecurityTrust(format);
            }

            // Each non-null argument is converted from its ToString() text by
            // JamesFormatter.ToSafeHtml. A null argument stays null, and string.Format renders it
            // as an empty string.
            var safeArgs = args.Select(a => a is null ? null : JamesFormatter.ToSafeHtml(a.ToString())).ToArray();

            // string.Format still throws FormatException if the format refers to more placeholders
            // than the arguments supplied.
            return HtmlValue.BypassSecurityTrust(string.Format(format, safeArgs.Cast<object>().ToArray()));
        }
    }
}
