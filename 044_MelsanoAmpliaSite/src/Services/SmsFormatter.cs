/*
 * Builds the SMS texts sent to users: issue links, verification-code templates and authentication
 * or ownership codes. Each text comes from localized resources. A context variant of the resource
 * is chosen when SmsContextInfo is configured. Optionally an app hash is appended, and every
 * result passes through RemoveDiacritics before being returned.
 */
using System;
using Melsano.Amplia.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine;

namespace Melsano.Amplia.Site.Services
{
    public class SmsFormatter : ISmsFormatter
    {
        private readonly GeneralConfig generalConfig;
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly IStringLocalizer<SmsFormatter> stringLocalizer;

        public SmsFormatter(IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appGeneralConfig, IStringLocalizer<SmsFormatter> stringLocalizer)
        {
            this.generalConfig = generalConfig.Value;
            this.appGeneralConfig = appGeneralConfig.Value;
            this.stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Generates the SMS contents for issuers
        /// </summary>
        public string FormatIssueLink(string secret)
        {
            var baseUri = generalConfig.GetSiteUri();
            // Relative resolution against the site URI follows Uri rules. If the site URI's path
            // lacks a trailing slash, its last segment is replaced by "issue/…" rather than
            // extended.
            var link = new Uri(baseUri, $"issue/{secret}");

            var message = string.IsNullOrEmpty(appGeneralConfig.SmsContextInfo) ?
                  stringLocalizer["SmsIssueLinkMessage", link.AbsoluteUri]
                : stringLocalizer["SmsIssueLinkMessageWithContext", link.AbsoluteUri, appGeneralConfig.SmsContextInfo];

            return message.ToString().RemoveDiacritics();
        }

        /// <summary>
        /// The literal "{999999}" is inserted into the message in place of a code. The result is
        /// therefore a template carrying that token, not a finished message.
        /// </summary>
        public string FormatVerificationCodeTemplate(string appHashString = null)
        {
            var baseMessage = string.IsNullOrEmpty(appGeneralConfig.SmsContextInfo) ?
                  stringLocalizer["SmsMessage", "{999999}"]
                : stringLocalizer["SmsMessageWithContext", "{999999}", appGeneralConfig.SmsContextInfo];

            return addAppHashAndRemoveDiacritics((string)baseMessage, appHashString);
        }

        public string FormatManagedCertificateAuthentication(string code, string appHashString = null)
        {
            var baseMessage = stringLocalizer["ManagedCertificateAuthenticationMessage", code];
            return addAppHashAndRemoveDiacritics((string)baseMessage, appHashString);
        }

        public string FormatNumberOwnershipVerification(string code, string appHashString = null)
        {
            var baseMessage = stringLocalizer["NumberOwnershipVerificationMessage", code];
            return addAppHashAndRemoveDiacritics((string)baseMessage, appHashString);
        }

        /// <summary>
        /// With no hash, the message is returned unchanged apart from diacritic removal. Otherwise
        /// it becomes "&lt;#&gt; " plus the message, then CRLF, then the hash on its own line.
        /// </summary>
        private string addAppHashAndRemoveDiacritics(string baseMessage, string appHashString)
        {
            var message = string.IsNullOrEmpty(appHashString) ?
                baseMessage :
                $"<#> {baseMessage}\r\n{appHashString}";
            return message.RemoveDiacritics();
        }
    }
}
