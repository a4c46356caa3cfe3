/*
 * Builds the SMS texts sent around certificate issuance. Each method picks a template and then
 * substitutes placeholders. The template is the text configured under LocalizerConfig.Sms when it
 * is non-empty, and otherwise the localized resource with the same key. The placeholders cover the
 * order number, the second issue key, an issue link where the message has one, and a suffix from
 * Util.GetIssueKey2Suffix. RemoveDiacritics runs last, so substituted values are also stripped of
 * accents.
 */
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class SmsFormatter
    {
        private readonly IStringLocalizer<SmsFormatter> localizer;
        private readonly UrlProvider urlProvider;
        private readonly IOptions<LocalizerConfig> localizerConfig;
        private readonly IOptions<OrderConfig> orderConfig;

        public SmsFormatter(
            IStringLocalizer<SmsFormatter> localizer,
            UrlProvider urlProvider,
            IOptions<LocalizerConfig> localizerConfig,
            IOptions<OrderConfig> orderConfig)
        {
            this.localizer = localizer;
            this.urlProvider = urlProvider;
            this.localizerConfig = localizerConfig;
            this.orderConfig = orderConfig;
        }

        public string FormatIssueCertificate(string issueKey2, Order order)
        {  
            // An absent Sms section or an empty configured string both fall back to the localizer,
            // so a blank setting cannot produce an empty SMS.
            var smsTemplate = !string.IsNullOrEmpty(this.localizerConfig.Value.Sms?.SmsIssueKeyMessage)
                ? this.localizerConfig.Value.Sms.SmsIssueKeyMessage
                : this.localizer["SmsIssueKeyMessage"];

            // A placeholder missing from the template is skipped without error. A template
            // placeholder not listed here stays in the text literally.
            smsTemplate = smsTemplate
                .Replace("{{OrderNumber}}", order.Number)
                .Replace("{{IssueKey2}}", issueKey2)
                .Replace("{{IssueLink}}", urlProvider.GetIssueUrl(order))
                .Replace("{{IssueKey2Suffix}}", Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1))
                .RemoveDiacritics();

            return smsTemplate;
        }

        public string FormatOnlineIssuance(string issueKey2, Order order)
        {
            var smsTemplate = !string.IsNullOrEmpty(localizerConfig.Value.Sms?.SmsOnlineIssuanceMessage)
                ? localizerConfig.Value.Sms.SmsOnlineIssuanceMessage
                : localizer["SmsOnlineIssuanceMessage"];

            // Unlike the other formatters, the suffix depends on the order itself through
            // UsesIssueKey1, negated, and not only on the global DisableIssueKey1 setting.
            smsTemplate = smsTemplate
                .Replace("{{OrderNumber}}", order.Number)
                .Replace("{{IssueKey2}}", issueKey2)
                .Replace("{{IssueLink}}", urlProvider.GetOnlineIssuanceUrl(order))
                .Replace("{{IssueKey2Suffix}}", Util.GetIssueKey2Suffix(!order.UsesIssueKey1(orderConfig.Value.DisableIssueKey1)))
                .RemoveDiacritics();

            return smsTemplate;
        }

        public string FormatAgentIssueCertificate(string issueKey2, Order order)
        {
            var smsTemplate = !string.IsNullOrEmpty(localizerConfig.Value.Sms?.AgentIssueCertificateContent)
                ? localizerConfig.Value.Sms.AgentIssueCertificateContent
                : localizer["AgentIssueCertificateContent"];

            // No link is substituted here, so an {{IssueLink}} written into this template would
            // reach the recipient unchanged.
            smsTemplate = smsTemplate
                .Replace("{{OrderNumber}}", order.Number)
                .Replace("{{IssueKey2}}", issueKey2)
                .Replace("{{IssueKey2Suffix}}", Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1))
                .RemoveDiacritics();

            return smsTemplate;
        }

        public string FormatEarlyIssueKey2(string issueKey2, Order order)
        {
            var smsTemplate = !string.IsNullOrEmpty(localizerConfig.Value.Sms?.EarlyIssueKey2Message)
                ? localizerConfig.Value.Sms.EarlyIssueKey2Message
                : localizer["EarlyIssueKey2Message"];

            // Uses the same substitutions as the agent message: order number, second key and
            // suffix, but no link.
            smsTemplate = smsTemplate
                .Replace("{{OrderNumber}}", order.Number)
                .Replace("{{IssueKey2}}", issueKey2)
                .Replace("{{IssueKey2Suffix}}", Util.GetIssueKey2Suffix(orderConfig.Value.DisableIssueKey1))
                .RemoveDiacritics();

            return smsTemplate;
        }
    }
}
