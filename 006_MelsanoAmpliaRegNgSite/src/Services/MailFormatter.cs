using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Web = System.Web;

namespace Melsano.AmpliaRegNg.Site.Services
{
	/// <summary>
	/// Email formatter for Amplia.
	/// </summary>
	public class MailFormatter : EngineMailFormatter<Subscription, Agent, SubscriptionAccess,
		AuthorizationData, RootAuthorizationData, Api.EventTypes, Api.EntityTypes, Api.Roles, Api.RootRoles>
	{
		/// <summary>
		/// Placeholder names shared by every template; FormatWithCommonValues fills them for each
		/// mail.
		/// </summary>
		private const string ThemeColorKey = "ThemeColor";
		private const string AccentColorKey = "AccentColor";
		private const string ButtonTextColorKey = "ButtonTextColor";
		private const string LogoUrlKey = "LogoUrl";
		private const string WarningBoxKey = "WarningBox";
		private const string SupportEmailKey = "SupportEmail";
		private const string SupportWhatsappPhoneKey = "SupportWhatsappPhone";
		private const string SupportPhoneKey = "SupportPhone";

		private readonly Uri logoUri;

		private readonly IStringLocalizer<MailFormatter> localizer;
		private readonly UrlProvider urlProvider;
		private readonly ICustomizableAssetLoader customizableAssetLoader;
		private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
		private readonly IDataProtectionProvider dataProtectionProvider;
		private readonly IOptions<PublicContactConfig> publicContactConfig;
		private readonly IOptions<OrderConfig> orderConfig;
		private readonly ITimeProvider timeProvider;


		/// <summary>Constructor.</summary>
		public MailFormatter(IOptions<GeneralConfig> configAccessor, IOptions<LabelsConfig> labelsAccessor,
			IResourceLoader resourceLoader, IThemeProvider themeProvider, IStringLocalizerHelper localizerHelper,
			ApplicationManager appManager, IStringLocalizer<MailFormatter> localizer, UrlProvider urlProvider,
			ICustomizableAssetLoader customizableAssetLoader, CertificateFormatServiceProvider certificateFormatServiceProvider,
			IDataProtectionProvider dataProtectionProvider, IOptions<PublicContactConfig> publicContactConfig,
			IOptions<OrderConfig> orderConfig, ITimeProvider timeProvider)
			: base(configAccessor, labelsAccessor, resourceLoader, themeProvider, localizerHelper, appManager)
		{
			logoUri = new Uri(SiteUri, "/theme-assets/light-logo.png");
			this.localizer = localizer;
			this.urlProvider = urlProvider;
			this.customizableAssetLoader = customizableAssetLoader;
			this.certificateFormatServiceProvider = certificateFormatServiceProvider;
			this.dataProtectionProvider = dataProtectionProvider;
			this.publicContactConfig = publicContactConfig;
			this.orderConfig = orderConfig;
			this.timeProvider = timeProvider;
		}

		/// <summary>
		/// Applies the template to the given HTML values list and includes common values: theme color,
		/// accent color, button text color, logo uri and warning box.
		/// </summary>
		/// <param name="templateName">Template name.</param>
		/// <param name="values">HTML values.</param>
		/// <returns>HTML with the template applied and custom variables replaced.</returns>
		public string FormatWithCommonValues(string templateName, Dictionary<string, HtmlValue> values)
		{
			// The dictionary passed in is modified and is the one rendered. Any entries the caller
			// set under these keys are overwritten.
			values[ThemeColorKey] = Theme.Value.Primary;
			values[AccentColorKey] = Theme.Value.Accent;
			values[LogoUrlKey] = logoUri;
			// Written as hex digits without a leading '#', in the same form as the placeholder
			// colours replaced in LoadTemplate.
			values[ButtonTextColorKey] = "fff";
			// A caller that wants a warning puts plain text under WarningBoxKey, and this step
			// replaces it with the boxed HTML.
			if (values.TryGetValue(WarningBoxKey, out var warningBoxText))
			{
				values[WarningBoxKey] = createWarningBox(warningBoxText.ToString()!);
			}
			else
			{
				// Set to empty so the template's warning placeholder still resolves when no
				// warning was asked for.
				values[WarningBoxKey] = String.Empty;
			}
			// This must be the last step before rendering. It uses Add for two keys, so it throws
			// if the caller already set them or if the same dictionary is passed here twice.
			fillContactInformation(values);
			return FormatTemplateSafe(templateName, values);
		}

		/// <summary>
		/// Format message to be sent when an order is ready to be issued.
		/// </summary>
		/// <param name="issueKey2">Alphanumeric issue key.</param>
		/// <param name="order">Order to be issued.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatIssueCertificate(string issueKey2, Order order)
		{
			var values = new Dictionary<string, HtmlValue>()
			{
				["buttonMessage"] = localizer["IssueButtonMessage"].ToString(),
				["title"] = String.Format(localizer["IssueTitle"]!, order.Number),
				["text"] = String.Format(localizer["IssueText"]!,
					Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1), issueKey2),
				["buttonLink"] = new Uri(urlProvider.GetIssueLink(order)),
				["fallbackMessage"] = localizer["IssueFallbackMessage"].ToString(),
				["fallbackLink"] = new Uri(urlProvider.GetIssueUrl(order)),
				[WarningBoxKey] = String.Format(localizer["IssueKey2Warning"]!, Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1))
			};

			return FormatWithCommonValues("SimpleInfo", values);
		}

		/// <summary>
		/// Format message to be sent when an order is ready to be issued via on line method.
		/// </summary>
		/// <param name="issueKey2">Alphanumeric issue key.</param>
		/// <param name="order">Order to be issued.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatOnlineIssuance(string issueKey2, Order order)
		{
			// The suffix here depends on whether this order uses issue key 1, not only on the
			// global flag. It is computed once and shared by the text and the warning.
			string issueKey2Suffix = Util.GetIssueKey2Suffix(!order.UsesIssueKey1(orderConfig.Value.DisableIssueKey1));

			var values = new Dictionary<string, HtmlValue>()
			{
				["buttonMessage"] = localizer["OnlineIssuanceButtonMessage"].ToString(),
				["title"] = String.Format(localizer["OnlineIssuanceTitle"]!, order.Number),
				["text"] = String.Format(localizer["OnlineIssuanceText"]!, issueKey2Suffix, issueKey2),
				["buttonLink"] = new Uri(urlProvider.GetOnlineIssuanceUrl(order)),
				["fallbackMessage"] = localizer["OnlineIssuanceFallbackMessage"].ToString(),
				["fallbackLink"] = new Uri(urlProvider.GetOnlineIssuanceUrl(order)),
				[WarningBoxKey] = String.Format(localizer["OnlineIssuanceKey2Warning"]!, issueKey2Suffix)
			};

			return FormatWithCommonValues("SimpleInfo", values);
		}

		/// <summary>
		/// Format message to be sent to registration agent when an order is ready to be issued.
		/// </summary>
		/// <param name="issueKey2">Alphanumeric issue key.</param>
		/// <param name="order">Order to be issued.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatAgentIssueCertificate(string issueKey2, Order order)
		{
			var values = new Dictionary<string, HtmlValue>()
			{
				["greetings"] = localizer.Gender("Greetings", order.Holder.GrammaticalGender, order.Holder.Name),
				["intro"] = String.Format(localizer["AgentIssueCertificateIntro"]!, order.Number),
				["content"] = String.Format(localizer["AgentIssueCertificateContent"]!,
					Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1), issueKey2),
				[WarningBoxKey] = String.Format(localizer["IssueKey2Warning"]!, Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1))
			};

			return FormatWithCommonValues("MultipleInfoWithoutButton", values);
		}

		/// <summary>
		/// Format message to be sent when an early ceriticate is issued with an early alphanumeric issue key.
		/// </summary>
		/// <param name="issueKey2">Alphanumeric issue key.</param>
		/// <param name="order">Issued order.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatEarlyIssueKey2(string issueKey2, Order order)
		{
			var values = new Dictionary<string, HtmlValue>()
			{
				["greetings"] = localizer.Gender("Greetings", order.Holder.GrammaticalGender, order.Holder.Name),
				["intro"] = String.Format(localizer["EarlyIssueKey2Intro"]!,
					Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1), order.Number),
				["content"] = String.Format(localizer["EarlyIssueKey2Content"]!,
					Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1), issueKey2),
				[WarningBoxKey] = String.Format(localizer["IssueKey2Warning"]!, Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1))
			};

			return FormatWithCommonValues("MultipleInfoWithoutButton", values);
		}

		/// <summary>
		/// Create the warning box html.
		/// </summary>
		/// <param name="message">Message displayed inside the box.</param>
		/// <returns>The warning box html.</returns>
		private HtmlValue createWarningBox(string message)
		{
			// The message is placed into the markup as given and the result is marked trusted, so
			// the text passed in must already be valid HTML.
			string warningBoxHtml = $@"
				<table style=""border-collapse:collapse;border-spacing:0;padding:0;text-align:left;vertical-align:top;margin-top:20px;margin-bottom:20px;width:100%"">
					<tbody>
						<tr style=""padding:0;text-align:left;vertical-align:top"">
							<td style=""Margin:0;border-collapse:collapse!important;background-color:#ffe6e6;border:2px solid #ff0000;border-radius:8px;color:#cc0000!important;font-family:Helvetica Neue,Helvetica,Arial,sans-serif;font-size:16px;font-weight:600;line-height:1.4;margin:0;padding:15px;text-align:center;vertical-align:top;word-wrap:normal"">
								{message}
							</td>
						</tr>
					</tbody>
				</table>";
			return HtmlValue.BypassSecurityTrust(warningBoxHtml);
		}

		/// <summary>
		/// Format message to be sent to the validation agent when holder's pre validation has been completed.
		/// </summary>
		/// <returns>Formatted HTML.</returns>
		public string FormatPreValidationCompleted(Order order, RegistrationAgent validationAgent)
		{
			var values = new Dictionary<string, HtmlValue>()
			{
				["greetings"] = localizer.Gender("Greetings", GrammaticalGenders.Unspecified, validationAgent.User.Name),
				["intro"] = String.Format(localizer["PreValidationCompletedIntro"]!, order.Number),
				["content"] = String.Format(localizer["PreValidationCompletedContent"]!, order.Holder.Name)
			};

			return FormatWithCommonValues("MultipleInfoWithoutButton", values);
		}

		/// <summary>
		/// Format message to be sent to the validation agent when an order is approved.
		/// </summary>
		/// <returns>Formatted HTML.</returns>
		public string FormatOrderApproved(Order order, RegistrationAgent validationAgent)
		{
			var values = new Dictionary<string, HtmlValue>()
			{
				["greetings"] = localizer.Gender("Greetings", GrammaticalGenders.Unspecified, validationAgent.User.Name),
				["intro"] = String.Format(localizer["OrderApprovedIntro"]!, order.Number),
				["content"] = String.Format(localizer["OrderApprovedContent"]!, order.Holder.Name)
			};

			return FormatWithCommonValues("MultipleInfoWithoutButton", values);
		}

		/// <summary>
		/// Format message to be sent to the validation agent when an order is transitioned to holder pendency.
		/// </summary>
		/// <param name="order">Pending order.</param>
		/// <param name="validationAgent">Validation agent.</param>
		/// <param name="statusTransitions">Status transition list.</param>
		/// <param name="holderInfo">Holder info.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatOrderPendency(Order order, RegistrationAgent validationAgent,
			IEnumerable<OrderStatusTransitionModel> statusTransitions, List<NameValue> holderInfo)
		{
			// This takes the first HolderPendency entry in the given order. The variable name
			// treats it as the latest, which assumes the sequence is listed newest first. It is
			// null when there is no such entry, and then the reason and the details text are
			// empty.
			var latestTransition = statusTransitions.FirstOrDefault(t => t.Status == OrderStatus.HolderPendency);

			var values = new Dictionary<string, HtmlValue>()
			{
				["greetings"] = localizer.Gender("Greetings", GrammaticalGenders.Unspecified, validationAgent.User.Name),
				["intro"] = String.Format(localizer["OrderPendencyIntro"]!, order.Number),
				["reason"] = getPendencyReason(latestTransition),
				["reasonDetails"] = String.Format(localizer["ReasonDetails"]!, latestTransition?.Description ?? ""),
				["orderData"] = localizer["OrderData"].ToString(),
				["orderDataList"] = getOrderDataList(order, validationAgent),
				["holderData"] = localizer["HolderData"].ToString(),
				["holderDataList"] = getHolderDataList(holderInfo),
				["date"] = localizer["Date"].ToString(),
				["status"] = localizer["Status"].ToString(),
				["description"] = localizer["Details"].ToString(),
				["history"] = localizer["History"].ToString(),
				["historyList"] = getTransitionHistoryList(statusTransitions)
			};

			return FormatWithCommonValues("OrderPendency", values);
		}

		/// <summary>
		/// The transitions are enumerated here and again by FirstOrDefault in FormatOrderPendency,
		/// so the sequence must support being enumerated more than once.
		/// </summary>
		private HtmlValue getTransitionHistoryList(IEnumerable<OrderStatusTransitionModel> statusTransitions)
		{
			return HtmlValue.BypassSecurityTrust(String.Concat(statusTransitions.Select(getAsTransitionHistoryListItem)));
		}

		private HtmlValue getAsTransitionHistoryListItem(OrderStatusTransitionModel statusTransition)
		{
			var str = "<tr style=\"padding: 0; text-align: left; vertical-align: top;\">";
			// Every cell value is HTML-encoded because the whole row is marked trusted. The date
			// is shifted to the configured default time zone and formatted with "g", the short
			// date and time of the current culture.
			str += $"<td style=\"font-size: 16px; padding: 0 5px; color: #555 !important; font-family: Helvetica Neue,Helvetica,Arial,sans-serif; font-weight: 400; line-height: 1.5; word-wrap: normal; border: 1px solid black; width: 25%\">{Web.HttpUtility.HtmlEncode(EngineUtil.ConvertToDefaultTimeZone(statusTransition.Date, Config).ToString("g"))}</td>";
			str += $"<td style=\"font-size: 16px; padding: 0 5px; color: #555 !important; font-family: Helvetica Neue,Helvetica,Arial,sans-serif; font-weight: 400; line-height: 1.5; word-wrap: normal; border: 1px solid black; width: 25%\">{Web.HttpUtility.HtmlEncode(localizer[$"OrderStatus.{statusTransition.Status}"])}</td>";
			str += $"<td style=\"font-size: 16px; padding: 0 5px; color: #555 !important; font-family: Helvetica Neue,Helvetica,Arial,sans-serif; font-weight: 400; line-height: 1.5; word-wrap: normal; border: 1px solid black; width: 25%\">{Web.HttpUtility.HtmlEncode(statusTransition.Description)}</td>";
			str += "</tr>";
			return HtmlValue.BypassSecurityTrust(str);
		}

		private string getPendencyReason(OrderStatusTransitionModel? statusTransition)
		{
			// A missing transition or a transition without a reason yields an empty string, not a
			// "Reason" line.
			if (statusTransition?.PendencyReason == null) return "";

			var reason = localizer[$"OrderPendencyReasons.{statusTransition.PendencyReason.Value}"].ToString();

			// For Other, the free-text ReasonDesc follows the localized reason in parentheses.
			if (statusTransition.PendencyReason.Value == OrderPendencyReasons.Other)
			{
				reason += $" ({statusTransition.ReasonDesc})";
			}

			return String.Format(localizer["Reason"]!, reason);
		}

		private HtmlValue getOrderDataList(Order order, RegistrationAgent validationAgent)
		{
			var rows = new List<string>
			{
				String.Format(localizer["OrderNumber"]!, order.Number),
				String.Format(localizer["OrderStatus"]!, localizer[$"OrderStatus.{order.Status}"]),
				String.Format(localizer["CertificateType"]!, order.Type.Name),
				String.Format(localizer["IssueType"]!, localizer[$"IssueTypes.{order.IssueType}"]),
				String.Format(localizer["RegistrationAuthority"]!, order.RegistrationAuthority.Name),
				String.Format(localizer["ServicePlace"]!, validationAgent.RegistrationAuthority.Name)
			};
			return getAsListItem(rows);
		}

		private HtmlValue getHolderDataList(List<NameValue> holderInfo)
		{
			// Builds plain "Name: Value" strings. Encoding happens in getAsListItem.
			var rows = holderInfo.Select(v => v.Name + ": " + v.Value);
			return getAsListItem(rows);
		}

		/// <summary>
		/// Each value is encoded and wrapped in &lt;li&gt;. An empty sequence yields an empty
		/// string, so the list renders with no items.
		/// </summary>
		private HtmlValue getAsListItem(IEnumerable<string> values)
		{
			var str = "";
			foreach (var v in values)
			{
				str += "<li>" + Web.HttpUtility.HtmlEncode(v) + "</li>";
			}
			return HtmlValue.BypassSecurityTrust(str);
		}

		/// <summary>
		/// Format message to be sent when a certificate is issued.
		/// </summary>
		/// <param name="order">Order.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatCertificateIssued(Order order)
		{
			var values = new Dictionary<string, HtmlValue>
			{
				["greetings"] = localizer.Gender("Greetings", order.Holder.GrammaticalGender, order.Holder.Name),
				["intro"] = String.Format(localizer["CertificateIssuedText"]!, order.Number),
				["certificateData"] = localizer["CertificateData"].ToString(),
				["holderIdentifier"] = String.Format(localizer["HolderIdentifier"]!,
					order.Holder.Identifier),
				["validityStart"] = String.Format(localizer["ValidityStart"]!,
					EngineUtil.ConvertToDefaultTimeZone(order.CertificateValidityStartDate!.Value, Config).ToString("g")),
				["validityEnd"] = String.Format(localizer["ValidityEnd"]!,
					EngineUtil.ConvertToDefaultTimeZone(order.CertificateValidityEndDate!.Value, Config).ToString("g")),
				["raName"] = String.Format(localizer["RAName"]!, order.RegistrationAuthority.Name)
			};

			return FormatWithCommonValues("CertificateIssued", values);
		}

		/// <summary>
		/// Format message to be sent when a certificate is revoked.
		/// </summary>
		/// <param name="order">Order.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatCertificateRevoked(Order order)
		{
			var values = new Dictionary<string, HtmlValue>
			{
				["greetings"] = localizer.Gender("Greetings", order.Holder.GrammaticalGender, order.Holder.Name),
				["intro"] = HtmlValue.BypassSecurityTrust(String.Format(localizer["CertificateRevokedText"]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["content"] = ""
			};

			return FormatWithCommonValues("MultipleInfoWithoutButton", values);
		}

		/// <summary>
		/// Format message to be sent when a certificate is near expiration to renew it.
		/// </summary>
		/// <param name="order">Order.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatCertificationRenewalAlert(Order order, bool expired)
		{
			var certificateFormatService = certificateFormatServiceProvider.GetService(order.CertificateFormat);
			var validityStart = EngineUtil.ConvertToDefaultTimeZone(order.CertificateValidityStartDate!.Value, Config);
			var validityEnd = EngineUtil.ConvertToDefaultTimeZone(order.CertificateValidityEndDate!.Value, Config);
			// This is the first space-separated word, so "First Last" gives "First". A name that
			// starts with a space gives an empty first name.
			var holderFirstName = order.Holder.Name.Split(' ').FirstOrDefault();
			var unsubscribeSession = new EmailUnsubscribeSession
			{
				EmailAddress = order.Holder.EmailAddress,
				HolderFirstName = holderFirstName,
				NotificationType = Api.NotificationTypes.CertificateExpiration,
				ExpiresOn = timeProvider.Now + EmailUnsubscribeSession.Validity
			};
			// The unsubscribe endpoint must unprotect the token with the same
			// DataProtectionPurposes value, because a protector with a different purpose cannot
			// read it.
			var unsubscribeToken = dataProtectionProvider.CreateProtector(DataProtectionPurposes.EmailUnsubscribeTokenProtection).Protect(unsubscribeSession.Serialize());
			// The token is escaped so it travels as a single query value. The leading slash
			// discards any path on SiteUri, as with the logo.
			var unsubscribeLink = new Uri(SiteUri, "/email-unsubscription/?unsubscribeToken=" + Uri.EscapeDataString(unsubscribeToken));

			var values = new Dictionary<string, HtmlValue>
			{
				["HolderFirstName"] = holderFirstName ?? String.Empty,
				["SubjectName"] = certificateFormatService.GetSubjectName(order),
				["ExpirationDate"] = validityEnd.ToString("d"),
				["ExpirationTime"] = validityEnd.ToString("G"),
				["SubjectIdentifierLabel"] = certificateFormatService.GetSubjectIdentifierLabel(order),
				["SubjectIdentifier"] = certificateFormatService.GetSubjectIdentifier(order),
				["CertificateType"] = order.Type.Name,
				["OrderNumber"] = order.Number,
				["ValidityStartDate"] = validityStart.ToString("d"),
				["ValidityStartTime"] = validityStart.ToString("G"),
				["UnsubscribeLinkUrl"] = unsubscribeLink
			};
			// The renewal link is optional. When none is configured for the registration
			// authority, both renewal keys are absent, and the templates have to handle that.
			var certificateRenewalLinkUrl = urlProvider.GetCertificateRenewalLink(order.RegistrationAuthority);
			if (!string.IsNullOrEmpty(certificateRenewalLinkUrl))
			{
				var uri = new Uri(certificateRenewalLinkUrl);
				values["CertificateRenewalLinkUrl"] = uri;
				values["CertificateRenewalLinkText"] = uri.Authority + uri.PathAndQuery + uri.Fragment;
			}

			// Both names go through LoadTemplate and are read from customizable assets only if
			// they appear in CustomizableEmailTemplates.Templates.
			var templateName = expired ? "CertificateRenewalExpiredTemplate.html" : "CertificateRenewalNearExpirationTemplate.html";
			return FormatWithCommonValues(templateName, values);
		}

		protected override string LoadTemplate(string templateName)
		{
			// Templates not in the customizable list come from the base loader unchanged.
			// Customizable ones come from the asset loader with their placeholder colours swapped
			// for the theme colours.
			if (!Constants.CustomizableEmailTemplates.Templates.Contains(templateName))
			{
				return base.LoadTemplate(templateName);
			}

			// LoadTemplate is synchronous, so the asynchronous load runs on the thread pool and is
			// waited on. GetAwaiter().GetResult() rethrows the original exception, not an
			// AggregateException.
			var assetDataTask = Task.Run(() => customizableAssetLoader.GetAssetAsync(templateName));
			var (bytes, filename) = assetDataTask.GetAwaiter().GetResult();
			// The asset bytes are decoded as UTF-8. The placeholder hex sequences are replaced
			// wherever they occur, ignoring case, so a template must not use them for any other
			// colour or text.
			var template = Encoding.UTF8.GetString(bytes);
			// replace the placeholder colors with the theme colors
			template = template
				.Replace("0000ff", Theme.Value.Primary, StringComparison.OrdinalIgnoreCase)
				.Replace("ff00ff", Theme.Value.Accent, StringComparison.OrdinalIgnoreCase);
			return template;
		}

		/// <summary>
		/// Format message to be sent when a holder has been invited to a video conference room to validate an order.
		/// </summary>
		/// <param name="order">Order to be validated.</param>
		/// <param name="videoConferenceJoinLink">The link that will the holder join the video conference.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatVideoConferenceInvite(Order order, string videoConferenceJoinLink)
		{
			var values = getVideoConferenceInviteBaseValues(order, videoConferenceJoinLink);

			return FormatWithCommonValues("SimpleInfo", values);
		}

		/// <summary>
		/// Format message to be sent when a holder has been invited to a video conference room to validate an order,
		/// using an email OTP as authentication factor, used in throttled operation.
		/// </summary>
		/// <param name="order">Order to be validated.</param>
		/// <param name="videoConferenceJoinLink">The link that will the holder join the video conference.</param>
		/// <param name="otp">The otp value.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatVideoConferenceInviteOtp(Order order, string videoConferenceJoinLink, int otp)
		{
			var values = getVideoConferenceInviteBaseValues(order, videoConferenceJoinLink);
			// The OTP is an int, so leading zeros are not kept: 42 renders as "42".
			values["otp"] = otp.ToString();

			return FormatWithCommonValues("VideoconferenceInviteOtp", values);
		}

		/// <summary>
		/// Format message to be sent when a holder must validate the email address that will be used in a certificate.
		/// </summary>
		/// <param name="order">The order that represents the certificate.</param>
		/// <param name="holderEmailValidationLink">The link that the holder can use to validate the email.</param>
		/// <param name="otp">The otp value, if used in a throttled operation.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatHolderEmailValidation(Order order, string holderEmailValidationLink, int? otp)
		{
			// With an OTP, the text resource changes and the mail switches to the OTP template
			// (see formatPreValidationLink).
			string textResourceName = otp.HasValue ? "HolderEmailValidationOtpText" : "HolderEmailValidationText";
			var values = new Dictionary<string, HtmlValue>()
			{
				["buttonMessage"] = localizer["HolderEmailValidationButtonMessage"].ToString(),
				["title"] = HtmlValue.BypassSecurityTrust(String.Format(localizer["HolderEmailValidationTitle"]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["text"] = HtmlValue.BypassSecurityTrust(String.Format(localizer[textResourceName]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["buttonLink"] = new Uri(holderEmailValidationLink),
				["fallbackMessage"] = localizer["HolderEmailValidationFallbackMessage"].ToString(),
				["fallbackLink"] = new Uri(holderEmailValidationLink)
			};

			return formatPreValidationLink(values, otp);
		}

		/// <summary>
		/// Format message to be sent when a holder must redo pre-validation capture, continuing from the previous steps.
		/// </summary>
		/// <param name="order">The order of the certificate.</param>
		/// <param name="preValidationLink">The link that the holder can use to resume the pre-validation.</param>
		/// <param name="otp">The otp value, if used in a throttled operation.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatPreValidationRedoRequested(Order order, string preValidationLink, int? otp)
		{
			return formatPreValidationRecapture("PreValidationRedoRequested", order, preValidationLink, otp);
		}

		/// <summary>
		/// Format message to be sent when a holder can start again pre-validation capture, from the beginning,
		/// after having their throttling attempt quota reset.
		/// </summary>
		/// <param name="order">The order of the certificate.</param>
		/// <param name="preValidationLink">The link that the holder can use to resume the pre-validation.</param>
		/// <param name="otp">The otp value, if used in a video conference throttled operation.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatPreValidationAttemptsReleased(Order order, string preValidationLink, int? otp)
		{
			return formatPreValidationRecapture("PreValidationAttemptsReleased", order, preValidationLink, otp);
		}

		/// <summary>
		/// The title and text resources are looked up as resourcePrefix + "Title" and
		/// resourcePrefix + "Text", so every prefix needs both entries.
		/// </summary>
		private string formatPreValidationRecapture(string resourcePrefix, Order order, string preValidationLink, int? otp)
		{
			var values = new Dictionary<string, HtmlValue>()
			{
				["buttonMessage"] = localizer["PreValidationRecaptureButtonMessage"].ToString(),
				["title"] = HtmlValue.BypassSecurityTrust(String.Format(localizer[resourcePrefix + "Title"]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["text"] = HtmlValue.BypassSecurityTrust(String.Format(localizer[resourcePrefix + "Text"]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["buttonLink"] = new Uri(preValidationLink),
				["fallbackMessage"] = localizer["PreValidationRecaptureFallbackMessage"].ToString(),
				["fallbackLink"] = new Uri(preValidationLink)
			};

			return formatPreValidationLink(values, otp);
		}

		/// <summary>
		/// Without an OTP this is the plain link mail. With one, the OTP template is used and a
		/// warning text is added, which FormatWithCommonValues turns into the warning box.
		/// </summary>
		private string formatPreValidationLink(Dictionary<string, HtmlValue> values, int? otp)
		{
			if (!otp.HasValue)
			{
				return FormatWithCommonValues("SimpleInfo", values);
			}

			values["otp"] = otp.Value.ToString();
			values[WarningBoxKey] = localizer["PreValidationOtpWarning"].ToString()!;
			return FormatWithCommonValues("VideoconferenceInviteOtp", values);
		}

		private Dictionary<string, HtmlValue> getVideoConferenceInviteBaseValues(Order order, string videoConferenceJoinLink)
		{
			return new Dictionary<string, HtmlValue>()
			{
				["buttonMessage"] = localizer["VideoConferenceButtonMessage"].ToString(),
				["title"] = HtmlValue.BypassSecurityTrust(String.Format(localizer["VideoConferenceTitle"]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["text"] = HtmlValue.BypassSecurityTrust(String.Format(localizer["VideoConferenceText"]!, Web.HttpUtility.HtmlEncode(order.GetActiveVideoConferenceNumber()))),
				["buttonLink"] = new Uri(videoConferenceJoinLink),
				["fallbackMessage"] = localizer["VideoConferenceInviteFallbackMessage"].ToString(),
				["fallbackLink"] = new Uri(videoConferenceJoinLink)
			};
		}

		/// <summary>
		/// Format message to be sent when an order must be validated in person.
		/// </summary>
		/// <param name="order">Order to be validated.</param>
		/// <param name="videoIdentificationLink">The link to use video identification to validate the order.</param>
		/// <returns>Formatted HTML.</returns>
		public string FormatVideoIdentificationLink(Order order, string videoIdentificationLink)
		{
			var values = new Dictionary<string, HtmlValue>()
			{
				["buttonMessage"] = localizer["VideoIdentificationButtonMessage"].ToString(),
				["title"] = HtmlValue.BypassSecurityTrust(String.Format(localizer["VideoIdentificationTitle"]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["text"] = HtmlValue.BypassSecurityTrust(String.Format(localizer["VideoIdentificationText"]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["buttonLink"] = new Uri(videoIdentificationLink),
				["fallbackMessage"] = localizer["VideoIdentificationFallbackMessage"].ToString(),
				["fallbackLink"] = new Uri(videoIdentificationLink)
			};

			return FormatWithCommonValues("SimpleInfo", values);
		}

		/// <summary>
		/// The title's order number is encoded because the formatted text is marked trusted. The
		/// OTP follows the same int rendering as in FormatVideoConferenceInviteOtp.
		/// </summary>
		public string FormatOtp(Order order, int otp)
		{
			var values = new Dictionary<string, HtmlValue>()
			{
				["title"] = HtmlValue.BypassSecurityTrust(string.Format(localizer["OtpTitle"]!, Web.HttpUtility.HtmlEncode(order.Number))),
				["otp"] = otp.ToString()
			};

			return FormatWithCommonValues("Otp", values);
		}

		private void fillContactInformation(Dictionary<string, HtmlValue> values)
		{
			// Add, not the indexer, so a duplicate key throws instead of being silently replaced.
			values.Add("contactMessage", localizer["ContactMessage"].ToString()!);

			var publicContactInfo = HtmlValue.BypassSecurityTrust(createPublicContactInformation());
			values.Add("publicContactInfo", publicContactInfo);
			// These three keys are always set. The link helpers return an empty string for a null
			// or empty setting, so the template placeholders resolve to nothing.
			values[SupportEmailKey] = HtmlValue.BypassSecurityTrust(getEmailLink(publicContactConfig.Value.Email));
			values[SupportWhatsappPhoneKey] = HtmlValue.BypassSecurityTrust(getWhatsappLink(publicContactConfig.Value.WhatsappPhone));
			values[SupportPhoneKey] = HtmlValue.BypassSecurityTrust(getPhoneLink(publicContactConfig.Value.Phone));
		}

		private string createPublicContactInformation()
		{
			var contacts = new List<string>();

			// Only configured contacts are listed, each as an encoded localized label followed by
			// its link.
			if (!string.IsNullOrWhiteSpace(publicContactConfig.Value.Email))
			{
				var linkEmail = getEmailLink(publicContactConfig.Value.Email);
				contacts.Add($"<strong>{Web.HttpUtility.HtmlEncode(localizer["Email"].ToString())}</strong>: {linkEmail}");
			}

			if (!string.IsNullOrWhiteSpace(publicContactConfig.Value.WhatsappPhone))
			{
				var linkWhatsapp = getWhatsappLink(publicContactConfig.Value.WhatsappPhone);
				contacts.Add($"<strong>{Web.HttpUtility.HtmlEncode(localizer["WhatsappPhone"].ToString())}</strong>: {linkWhatsapp}");
			}

			if (!string.IsNullOrWhiteSpace(publicContactConfig.Value.Phone))
			{
				var linkPhone = getPhoneLink(publicContactConfig.Value.Phone);
				contacts.Add($"<strong>{Web.HttpUtility.HtmlEncode(localizer["Phone"].ToString())}</strong>: {linkPhone}");
			}

			// Entries are separated by <br/>. With no contacts configured, the paragraph is still
			// emitted, with empty content.
			var publicContactInfoHtml = String.Join("<br/>", contacts);
			return getContactInfoParagraph(publicContactInfoHtml);
		}

		private string getContactInfoParagraph(string contactInfoHtml)
		{
			return @"
				<p style=""margin:0;margin-bottom:10px;color:#555!important;
					font-family:Helvetica Neue,Helvetica,Arial,sans-serif;font-size:16px;
					font-weight:400;line-height:1.5;padding:0;text-align:center"">
					<small style=""color:#555!important;font-size:80%"">" + contactInfoHtml + @"</small>
				</p>";
		}

		private string getEmailLink(string emailAddress)
		{
			if (String.IsNullOrEmpty(emailAddress))
			{
				return String.Empty;
			}

			var url = "mailto:" + Uri.EscapeDataString(emailAddress);
			var text = Web.HttpUtility.HtmlEncode(emailAddress);
			return $"<a href=\"{url}\" target=\"_blank\" rel=\"noopener\">{text}</a>";
		}

		private string getWhatsappLink(string whatsappPhone)
		{
			if (String.IsNullOrEmpty(whatsappPhone))
			{
				return String.Empty;
			}

			var url = "https://wa.me/" + Regex.Replace(whatsappPhone, @"\D", "");
			var text = Web.HttpUtility.HtmlEncode(whatsappPhone);
			return $"<a href=\"{url}\" target=\"_blank\" rel=\"noopener\">{text}</a>";
		}

		private string getPhoneLink(string phone)
		{
			if (String.IsNullOrEmpty(phone))
			{
				return String.Empty;
			}

			// Non-digits are removed, including a leading '+': "+1 555-0100" becomes
			// "tel:15550100". The visible text keeps the configured form.
			var url = "tel:" + Regex.Replace(phone, @"\D", "");
			var text = Web.HttpUtility.HtmlEncode(phone);
			return $"<a href=\"{url}\" target=\"_blank\" rel=\"noopener\">{text}</a>";
		}
	}
}
