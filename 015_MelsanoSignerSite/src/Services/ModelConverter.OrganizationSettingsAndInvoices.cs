/*
 * Converts stored organization settings, document marks, certificates, invoices, transactions,
 * payments and webhook records into the API models returned to clients. The aggregate settings
 * method builds one OrganizationSettingsModel by passing each settings section to a matching
 * ToModel overload and wrapping plain flags in small section models. Logo and signature image
 * addresses are built from the subscription id through accessTicketProvider or a ticket helper,
 * not from stored paths. Invoice details read the caller's permissions for the invoice's
 * organization from roleAuthorizationService and leave out payment and receipt data the caller may
 * not see. Both webhook delivery shapes share one private fill routine for their common fields.
 */
using System.Security.Claims;
using Melsano.Amplia.Api.Certificates;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DsrRequests;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services
{
    public partial class ModelConverter : Spa.Engine.Services.EngineModelConverter<Subscription, Agent, Entities.User, Application, 
        SubscriptionAccess, ApplicationKey, Api.SubscriptionModel, Api.Users.UserModel, Api.Authorization.AuthorizationData, 
        Api.Authorization.RootAuthorizationData, Api.Authorization.SubscriptionAccessModel, Api.Authorization.SubscriptionAccessDetailedModel, 
        EventTypes, EntityTypes, Roles, RootRoles>
    {
        /// <summary>
        /// Mail, Reminder and SignatureImage are checked for null here because their overloads read
        /// the settings object without a null check. PrinterFriendly, ValidationStamp, General and
        /// Tags are passed straight through because those overloads return null for null input. The
        /// Timestamper, ElectronicSignature, RequireFolder, SignerPositioning and Datavalid section
        /// models are always created, even when their nullable flags are null, so the response
        /// always has those sections.
        /// </summary>
        public Api.Organizations.OrganizationSettingsModel ToModel(Guid subscriptionId, PrinterFriendlySettingsJson printerFriendlySettings, MailSettingsJson mailSettings, ReminderSettingsJson reminderSettings,
            SignatureImageSettingsJson signatureImageSettings, bool timestamperEnabled, bool? electronicSignatureEnabled, bool? customAuthenticationEnabled, ValidationStampSettingsJson validationStampSettings,
            OrganizationGeneralSettingsJson organizationGeneralSettings, OrganizationTagsSettingsJson organizationTagsSettings, bool? requireFolderOnDocumentCreation, bool? signerPositioningEnabled,
            AutomaticSignaturePositioningModes? automaticSignaturePositioning, bool? datavalidEnabled)
        {
            return new OrganizationSettingsModel
            {
                PrinterFriendly = ToModel(subscriptionId, printerFriendlySettings),
                Mail = mailSettings != null ? ToModel(mailSettings) : null,
                Reminder = reminderSettings != null ? ToModel(reminderSettings) : null,
                SignatureImage = signatureImageSettings != null ? ToModel(signatureImageSettings, subscriptionId) : null,
                Timestamper = new OrganizationTimestamperSettingsModel
                {
                    Enabled = timestamperEnabled
                },
                ElectronicSignature = new OrganizationElectronicSignatureSettingsModel
                {
                    Enabled = electronicSignatureEnabled,
                    CustomAuthenticationEnabled = customAuthenticationEnabled
                },
                ValidationStamp = ToModel(subscriptionId, validationStampSettings),
                General = ToModel(organizationGeneralSettings),
                Tags = ToModel(organizationTagsSettings),
                RequireFolder = new OrganizationRequireFolderSettingsModel
                {
                    Enabled = requireFolderOnDocumentCreation
                },
                SignerPositioning = new OrganizationSignerPositioningSettingsModel
                {
                    Enabled = signerPositioningEnabled,
                    AutomaticPositioning = automaticSignaturePositioning
                },
                Datavalid = new OrganizationDatavalidSettingsModel
                {
                    Enabled = datavalidEnabled
                }
            };
        }

        public OrganizationGeneralSettingsModel ToModel(OrganizationGeneralSettingsJson settings)
        {
            // A missing general settings section gives a null General section rather than a model
            // of default values.
            if (settings == null) return null;

            return new OrganizationGeneralSettingsModel
            {
                HideDownloadOptionForPendingDocuments = settings.HideDownloadOptionForPendingDocuments,
                ShowSignerIdentifier = settings.ShowSignerIdentifier,
                CentralizedLinkRequiresDigitalSignature = settings.CentralizedLinkRequiresDigitalSignature,
                CentralizedLinkAllowsRefusal = settings.CentralizedLinkAllowsRefusal,
                ParticipantTitles = settings.ParticipantTitles
            };
        }

        public OrganizationTagsSettingsModel ToModel(OrganizationTagsSettingsJson settings)
        {
            // A missing tags section gives a null Tags section.
            if (settings == null) return null;

            return new OrganizationTagsSettingsModel
            {
                TagLabels = settings.TagLabels,
                RequireTagOnDocumentCreation = settings.RequireTagOnDocumentCreation,
                RequireRegisteredTagLabels = settings.RequireRegisteredTagLabels
            };
        }

        /// <summary>
        /// Printer-friendly settings map one to one onto OrganizationVersionSettingsModel. Whenever
        /// the settings exist, the logo ticket location is made by accessTicketProvider for the
        /// organization's printer-friendly-logo route, built from subscriptionId only.
        /// </summary>
        public OrganizationVersionSettingsModel ToModel(Guid subscriptionId, PrinterFriendlySettingsJson settings)
        {
            if (settings == null) return null;

            return new OrganizationVersionSettingsModel
            {
                ShowLogo = settings.ShowLogo,
                ShowSummaryRight = settings.ShowSummaryRight,
                SummaryHeightCentimeters = settings.SummaryHeightCentimeters,
                SummaryLeadingCentimeters = settings.SummaryLeadingCentimeters,
                SummaryMarginToPageCentimeters = settings.SummaryMarginToPageCentimeters,
                SummaryTrailingCentimeters = settings.SummaryTrailingCentimeters,
                LogoHeightCentimeters = settings.LogoHeightCentimeters,
                LogoMarginBottomCentimeters = settings.LogoMarginBottomCentimeters,
                LogoMarginRightCentimeters = settings.LogoMarginRightCentimeters,
                LogoWidthCentimeters = settings.LogoWidthCentimeters,
                LogoTicket = new Api.TicketModel
                {
                    Location = accessTicketProvider.GetDownloadLink($"/api/organizations/{subscriptionId}/printer-friendly-logo")
                }
            };
        }

        /// <summary>
        /// Validation stamp settings fill the same OrganizationVersionSettingsModel under different
        /// source names: ShowOnRight becomes ShowSummaryRight, and HeightCentimeters,
        /// LeadingCentimeters, MarginToPageCentimeters and TrailingCentimeters become the
        /// Summary-prefixed fields. The logo link points at the validation-stamp-logo route for the
        /// same organization.
        /// </summary>
        public OrganizationVersionSettingsModel ToModel(Guid subscriptionId, ValidationStampSettingsJson settings)
        {
            if (settings == null) return null;

            return new OrganizationVersionSettingsModel
            {
                ShowLogo = settings.ShowLogo,
                ShowSummaryRight = settings.ShowOnRight,
                SummaryHeightCentimeters = settings.HeightCentimeters,
                SummaryLeadingCentimeters = settings.LeadingCentimeters,
                SummaryMarginToPageCentimeters = settings.MarginToPageCentimeters,
                SummaryTrailingCentimeters = settings.TrailingCentimeters,
                LogoHeightCentimeters = settings.LogoHeightCentimeters,
                LogoMarginBottomCentimeters = settings.LogoMarginBottomCentimeters,
                LogoMarginRightCentimeters = settings.LogoMarginRightCentimeters,
                LogoWidthCentimeters = settings.LogoWidthCentimeters,
                LogoTicket = new Api.TicketModel
                {
                    Location = accessTicketProvider.GetDownloadLink($"/api/organizations/{subscriptionId}/validation-stamp-logo")
                }
            };
        }

        /// <summary>
        /// Expects a non-null setting, since it reads its members directly. The aggregate method
        /// checks for null before calling.
        /// </summary>
        public OrganizationMailSettingsModel ToModel(MailSettingsJson setting)
        {
            return new OrganizationMailSettingsModel
            {
                LogoUrl = !string.IsNullOrEmpty(setting.LogoStorageId) ? $"/theme-assets/{setting.LogoStorageId}" : null,
                ThemeColor = setting.ThemeColor,
                ButtonBackgroundColor = setting.ButtonBackgroundColor,
                ButtonTextColor = setting.ButtonTextColor,
                SupportEmailAddress = setting.SupportEmailAddress,
                ThemeLinkColor = setting.ThemeLinkColor,
                EmailExtraContent = setting.EmailExtraContent,
                EmailSubjectPrefix = setting.EmailSubjectPrefix
            };
        }

        /// <summary>
        /// Expects a non-null setting. Only the reminder period in days is exposed.
        /// </summary>
        public OrganizationReminderSettingsModel ToModel(ReminderSettingsJson setting)
        {
            return new OrganizationReminderSettingsModel
            {
                PeriodInDays = setting.PeriodInDays
            };
        }

        public OrganizationSignatureImageSettingsModel ToModel(SignatureImageSettingsJson setting, Guid subscriptionId)
        {
            // Expects a non-null setting. A null VisualRepresentationEnabled falls back to the
            // site-wide visualRepresentationConfig.Enabled. The image URL is the Location of the
            // organization's signature image ticket, built from subscriptionId. StorageId only
            // decides whether a URL is given at all.
            return new OrganizationSignatureImageSettingsModel
            {
                VisualRepresentationEnabled = setting.VisualRepresentationEnabled ?? visualRepresentationConfig.Enabled,
                AlignTextOnMiddle = setting.AlignTextOnMiddle,
                AllowSignerCustomization = setting.AllowSignerCustomization,
                SignatureImageUrl = !string.IsNullOrEmpty(setting.StorageId) ? ToOrganizationsSignatureImageTicketModel(subscriptionId).Location : null
            };
        }

        public Api.DocumentMark.DocumentMarkModel ToModel(Site.Entities.DocumentMark mark)
        {
            return new Api.DocumentMark.DocumentMarkModel
            {
                Id = mark.Id,
                Type = mark.Type,
                IsPrePositioned = mark.IsPrePositioned,
                IsAutoPositioned = mark.IsAutoPositioned,
                IsReadyToBeStamped = mark.IsReadyToBeStamped,
                IsStampedOnCMS = mark.IsStampedOnCMS,
                TopLeftX = mark.TopLeftX,
                TopLeftY = mark.TopLeftY,
                Height = mark.Height,
                Width = mark.Width,
                PageNumber = mark.PageNumber,
                FontSize = mark.FontSize,
                ImageTicket = ToDocumentMarkImageTicketModel(mark),
                SignRuleUserId = mark.SignRuleUser?.UserId,
                FlowActionId = mark.FlowActionId
            };
        }

        /// <summary>
        /// Only the certificate's Id and Alias reach the attribute certificate model.
        /// </summary>
        public AttributeCertificateModel ToModel(CertificateSummary2 cert)
        {
            return new AttributeCertificateModel
            {
                Id = cert.Id,
                Alias = cert.Alias
            };
        }

        /// <summary>
        /// IsOpen is true only for InvoiceStatus.Open. Each InvoiceTotal goes through the
        /// InvoiceTotal overload below, keeping list order.
        /// </summary>
        public InvoiceSummaryModel ToSummaryModel(Invoice invoice)
        {
            return new InvoiceSummaryModel
            {
                Value = invoice.Value,
                IsOpen = invoice.Status == InvoiceStatus.Open,
                InvoiceTotals = invoice.InvoiceTotals.ConvertAll(it => ToModel(it)),
            };
        }

        /// <summary>
        /// Copies one transaction type's total, including the part counted inside the trial period.
        /// </summary>
        public InvoiceTotalSummaryModel ToModel(InvoiceTotal invoiceTotal)
        {
            return new InvoiceTotalSummaryModel
            {
                TransactionType = invoiceTotal.TransactionType,
                Total = invoiceTotal.Total,
                TotalInTrialPeriod = invoiceTotal.TotalInTrialPeriod
            };
        }

        /// <summary>
        /// Reads the transaction's Invoice and that invoice's Subscription, so both must be loaded.
        /// </summary>
        public TransactionListItemModel ToListModel(Transaction transaction)
        {
            return new TransactionListItemModel
            {
                Date = transaction.Date,
                Type = transaction.Type,
                TrialPeriod = transaction.Date <= transaction.Invoice.Subscription.TrialUntilDate
            };
        }

        /// <summary>
        /// Basic invoice fields, also used as the base of InvoiceDetailsModel in the details
        /// overload.
        /// </summary>
        public InvoiceModel ToModel(Invoice invoice)
        {
            return new InvoiceModel
            {
                Id = invoice.Id,
                Month = invoice.Month,
                Year = invoice.Year,
                Status = invoice.Status,
                Value = invoice.Value,
                SelectedPaymentMethod = invoice.SelectedPaymentMethod,
            };
        }

        public InvoiceDetailsModel ToModel(Invoice invoice, ClaimsPrincipal claims, Creditcard creditcard = null, List<Receipt> receipts = null)
        {
            var org = invoice.Subscription;
            // Permissions are worked out for the invoice's own organization, so the same claims
            // can allow different fields on invoices of different organizations.
            var permissions = roleAuthorizationService.GetPermissions(claims, org);
            var canPayInvoice = permissions.Contains(Permissions.PayInvoices);
            var canViewPaymentInformation = permissions.Contains(Permissions.ViewPaymentsInformation);
            var canViewReceipts = permissions.Contains(Permissions.ViewInvoiceReceipts);
            AutoChargeModel autoCharge = null;

            // Auto-charge data needs all three: permission to view payment information, a credit
            // card passed in, and a due date. The due date check also protects the dueDate.Value
            // read in the AutoCharge overload.
            if (canViewPaymentInformation && creditcard != null && invoice.DueDate != null)
            {
                autoCharge = ToModel(creditcard, invoice.DueDate);
            }

            // A payment counts as pending only for an open invoice with a positive value that has
            // at least one gateway invoice, no recorded payments, and no pending billing plan
            // change on the organization. For example, an open invoice of value 50 with one
            // gateway invoice and no payments gives true, but the first recorded payment turns it
            // false.
            var hasPendingPayment = invoice.Status == InvoiceStatus.Open &&
                invoice.Value > 0 &&
                invoice.GatewayInvoices.Any() &&
                !invoice.Payments.Any() &&
                !org.PendingBillingPlanId.HasValue;

            // Without view permission, Payments is null rather than empty. With permission, a null
            // Payments list stays null through the ?. operator. Receipts need both the receipts
            // permission and a receipts list from the caller.
            return new InvoiceDetailsModel(ToModel(invoice))
            {
                DueDate = invoice.DueDate,
                AutoCharge = autoCharge,
                Payments = canViewPaymentInformation ? invoice.Payments?.ConvertAll(p => ToModel(p)) : null,
                CanPayInvoice = canPayInvoice,
                CanViewPaymentsInformation = canViewPaymentInformation,
                Receipts = canViewReceipts && receipts != null ? receipts.ConvertAll(r => ToModel(r)) : null,
                HasPendingPayment = hasPendingPayment,
            };
        }

        /// <summary>
        /// The card is mapped by its two-argument overload with true. ChargeDate reads
        /// dueDate.Value, so a null due date throws here, and callers must check it first, as the
        /// details method does.
        /// </summary>
        public AutoChargeModel ToModel(Creditcard creditcard, DateTimeOffset? dueDate)
        {
            return new AutoChargeModel
            {
                Creditcard = ToModel(creditcard, true),
                ChargeDate = dueDate.Value,
            };
        }

        /// <summary>
        /// The payment's IsValid flag is exposed as Success.
        /// </summary>
        public PaymentModel ToModel(Payment payment)
        {
            return new PaymentModel
            {
                Currency = payment.Currency,
                Date = payment.Date,
                LrCode = payment.LrCode,
                PaymentMethod = payment.PaymentMethod,
                Success = payment.IsValid,
                Value = payment.Value
            };
        }

        /// <summary>
        /// Non-generic entry point for the plain settings model. The generic form serves derived
        /// webhook models.
        /// </summary>
        public WebhookSettingsModel ToModel(WebhookJson webhook)
        {
            return ToModel<WebhookSettingsModel>(webhook);
        }

        /// <summary>
        /// A null webhook gives a new T with default values instead of null.
        /// </summary>
        public T ToModel<T>(WebhookJson webhook) where T : WebhookSettingsModel, new()
        {
            var ret = new T();
            if (webhook != null)
            {
                ret.Id = webhook.Id;
                ret.Url = webhook.Url;
                // No token is returned when the webhook uses no authentication, even if one is
                // stored.
                ret.Token = webhook.AuthType == WebhookAuthenticationTypes.None ? null : webhook.Token;
                ret.AuthType = webhook.AuthType;
                ret.IsPaused = webhook.IsPaused;
                ret.MaxFailuresPerHour = webhook.MaxFailuresPerHour;
                // Null email and event type lists are replaced with empty lists, so clients never
                // get null for them.
                ret.SuspensionNotificationEmails = webhook.SuspensionNotificationEmails ?? new List<string>();
                ret.EventTypes = webhook.EventTypes ?? new List<WebhookTypes>();
                ret.UnavailabilityAlertsEnabled = webhook.UnavailabilityAlertsEnabled;
                ret.UnavailableSince = webhook.UnavailableSince;
                // A webhook without a stored timeout is marked as using the legacy timeout. It
                // reports WebhookSender.LegacyTimeout in whole seconds, because the int cast drops
                // any fraction.
                ret.UsesLegacyTimeout = !webhook.TimeoutSeconds.HasValue;
                ret.TimeoutSeconds = webhook.TimeoutSeconds ?? (int)WebhookSender.LegacyTimeout.TotalSeconds;
            }
            return ret;
        }

        /// <summary>
        /// The list form carries only the fields shared with the details form.
        /// </summary>
        public WebhookDeliveryModel ToModel(WebhookDelivery delivery)
        {
            var model = new WebhookDeliveryModel();
            fillDeliveryModel(delivery, model);
            return model;
        }

        public WebhookDeliveryDetailsModel ToDetailsModel(WebhookDelivery delivery)
        {
            // Payload, response body, error message and truncation flag appear only in the details
            // form. The shared fields are filled after them on the same object.
            var model = new WebhookDeliveryDetailsModel
            {
                Payload = delivery.Payload,
                ResponseBody = delivery.ResponseBody,
                ErrorMessage = delivery.ErrorMessage,
                IsResponseTruncated = delivery.IsResponseTruncated
            };
            fillDeliveryModel(delivery, model);
            return model;
        }

        /// <summary>
        /// Fills the fields common to both delivery models. The organization id comes from
        /// SubscriptionId, and OrganizationName is null when the delivery's Subscription is not
        /// loaded.
        /// </summary>
        private static void fillDeliveryModel(WebhookDelivery delivery, WebhookDeliveryModel model)
        {
            model.Id = delivery.Id;
            model.OrganizationId = delivery.SubscriptionId;
            model.OrganizationName = delivery.Subscription?.Name;
            model.WebhookId = delivery.WebhookId;
            model.WebhookUrl = delivery.WebhookUrl;
            model.EventType = delivery.EventType;
            model.DocumentId = delivery.DocumentId;
            model.Status = delivery.Status;
            model.Origin = delivery.Origin;
            model.HttpStatusCode = delivery.HttpStatusCode;
            model.DurationMilliseconds = delivery.DurationMilliseconds;
            model.Date = delivery.Date;
            model.ResentFromId = delivery.ResentFromId;
            model.EventId = delivery.EventId;
        }

    }
}
