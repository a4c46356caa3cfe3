/*
 * Turns Document entities into report cell text. SetDocumentReportData fills the common columns on
 * any IDocumentReportRow, and SetDocumentWithFlowReportData runs it first and then adds the
 * signature count and the signer, approver and observer lists. Each list line picks an identifier
 * handler by the actor's identifier type, and that handler formats its dates and identifier label.
 * The localizer turns status codes and words such as Pending into report text. The static getters
 * need no instance and return a caller-given default when data is missing.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports.Models;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System; 
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Services.Reports
{
    public class ReportHelper
    {
        /// <summary>
        /// Keys are raw strings: status codes, authentication type names and fixed words.
        /// </summary>
        private IStringLocalizer<ReportService> reportServiceLocalizer;
        /// <summary>
        /// Gives a handler per identifier type for each signer, approver and observer.
        /// </summary>
        private IdentifierHandlerProvider identifierHandlerProvider;
        /// <summary>
        /// Read once from options in the constructor and passed to every identifier label call.
        /// </summary>
        private readonly IdentifierScopeConfig identifierScopeConfig;
        /// <summary>
        /// Supplies both the display names in the lists and the social-name column.
        /// </summary>
        private SocialNameFormatter socialNameFormatter;

        public ReportHelper(
            IStringLocalizer<ReportService> reportServiceLocalizer,
            IdentifierHandlerProvider identifierHandlerProvider,
            IOptions<IdentifierScopeConfig> identifierScopeConfig,
            SocialNameFormatter socialNameFormatter )
        {
            this.reportServiceLocalizer = reportServiceLocalizer;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.socialNameFormatter = socialNameFormatter;
            this.identifierScopeConfig = identifierScopeConfig.Value;
        }

        public void SetDocumentReportData<T>(
            Document document, 
            IIdentifierHandler identifierHandler, 
            T model) where T : IDocumentReportRow
        {
            model.Id = document.Id.ToString();
            model.Name = document.Name;
            // The document's status code is used directly as the localizer key.
            model.Status = reportServiceLocalizer[document.StatusCode];
            // Both dates use the caller's handler, whereas the flow lists pick a handler per
            // actor.
            model.CreationDate = identifierHandler.FormatDate(document.CreationDate);
            model.UpdateDate = identifierHandler.FormatDate(document.UpdateDate);
            model.CreatedBy = GetCreatorName(document);
            // The social name comes from the formatter on CreatedBy itself, while the other
            // creator columns go through the static getters below.
            model.CreatedBySocialName = socialNameFormatter.GetSocialName(document.CreatedBy);
            model.CreatorEmailAddress = GetCreatorEmailAddress(document);
            model.CreatorIdentifier = GetCreatorIdentifier(document, identifierHandler);
            model.Organization = GetOrganizationName(document);
        }
        /// <summary>
        /// Fills the same model twice: the shared columns first, then the flow columns.
        /// </summary>
        public void SetDocumentWithFlowReportData<T>(
            Document document,
            IIdentifierHandler identifierHandler,
            T model) where T : IDocumentWithFlowReportRow
        {
            this.SetDocumentReportData(document, identifierHandler, model);
            model.SignaturesCount = GetSignaturesCount(document);
            model.Signers = formatDocumentSigners(document);
            model.Approvers = formatDocumentApprovers(document);
            model.Observers = formatDocumentObservers(document);
        }

        /// <summary>
        /// Called before any null check on the user, so the formatter can receive null for an actor
        /// with no user.
        /// </summary>
        private string reportName(User user) => socialNameFormatter.GetDisplayName(user);

        /// <summary>
        /// A name is given only when the subscription has no OwnerId. Example: OwnerId null and
        /// Name Finance gives Finance; an OwnerId or a null name gives defaultValue.
        /// </summary>
        public static string GetOrganizationName(Document document, string defaultValue = "")
        {
            return (document.Subscription.OwnerId == null ? document.Subscription.Name : null) ?? defaultValue;
        }
        public static string GetCreatorName(Document document, string defaultValue = "")
        {
            return document.CreatedBy?.Name ?? defaultValue;
        }
        /// <summary>
        /// The type pattern also fails on null, so a missing creator and a non-User creator both
        /// give defaultValue; a User with a null email returns null, not the default.
        /// </summary>
        public static string GetCreatorEmailAddress(Document document, string defaultValue = "")
        {
            if (document.CreatedBy is not User u)
                return defaultValue;

            return u.EmailAddress;
        }
        /// <summary>
        /// Unlike the email getter, an empty identifier also falls back to defaultValue; otherwise
        /// the handler formats it.
        /// </summary>
        public static string GetCreatorIdentifier(Document document, IIdentifierHandler identifierHandler, string defaultValue = "")
        {
            if (document.CreatedBy is not User u || string.IsNullOrEmpty(u.Identifier))
                return defaultValue;

            return identifierHandler.Format(u.Identifier);
        }
        /// <summary>
        /// Example: two signed signers, one pending signer and a rule where 3 of 5 users have a
        /// signature date give 2 + 0 + 3 = 5.
        /// </summary>
        public static int GetSignaturesCount(Document document)
        {
            return document.FlowActions.Sum(getSignatureCount);
        }
        private static int getSignatureCount(FlowAction action)
        {
            // Qualified because Signer alone would resolve to the Melsano.Signer namespace here.
            if (action is Entities.Signer s)
                return s.Status == ActionStatus.Signed ? 1 : 0;

            if (action is SignRule sr)
                return sr.SignRuleUsers.Count(sru => sru.SignatureDate != null);

            return 0;
        }

        /// <summary>
        /// All direct Signer lines come before all sign-rule user lines, whatever their order in
        /// FlowActions; with no actions the result is an empty string.
        /// </summary>
        private string formatDocumentSigners(Document document)
        {
            var list = document.FlowActions.OfType<Entities.Signer>().Select(formatSigner).ToList();
            var signRuleUserLines = document.FlowActions.OfType<SignRule>().SelectMany(rule => rule.SignRuleUsers).Select(formatSignRuleUser).ToList();
            list.AddRange(signRuleUserLines);
            return string.Join("\r\n", list);
        }

        private string formatSigner(Entities.Signer signer)
        {
            // This handler formats both the identifier label and the status date for this signer.
            IIdentifierHandler identifierHandler = identifierHandlerProvider.GetHandlerOfType(signer.IdentifierType);
            string text = reportName(signer.User);
            // The label part appears only when a user is attached; otherwise the line has no
            // parenthesis.
            string text2 = ((signer.User != null) ? " (" + identifierHandler.GetIdentifierLabel(signer.User, identifierScopeConfig) + ")" : string.Empty);
            // Builds name, then " - title" if any, then " (label)", then " - " and the status
            // text.
            return $"{text}{formatSignerTitle(signer.Title)}{text2} - {FormatSignerStatus(signer, identifierHandler)}";
        }
        private string formatSignRuleUser(SignRuleUser signRuleUser)
        {
            IIdentifierHandler identifierHandler = identifierHandlerProvider.GetHandlerOfType(signRuleUser.IdentifierType);
            string text = reportName(signRuleUser.User);
            string text2 = ((signRuleUser.User != null) ? " (" + identifierHandler.GetIdentifierLabel(signRuleUser.User, identifierScopeConfig) + ")" : string.Empty);
            // The title comes from the parent rule; a null rule or title leaves out the title
            // part.
            return $"{text}{formatSignerTitle(signRuleUser.SignRule?.Title)}{text2} - {FormatSignerStatus(signRuleUser, identifierHandler)}";
        }

        private static string formatSignerTitle(string title)
        {
            return string.IsNullOrEmpty(title) ? string.Empty : " - " + title;
        }

        /// <summary>
        /// A Signer has one UpdateDate. It is passed as the signature date only when Signed and as
        /// the refusal date only when Refused, so any other status shows Pending.
        /// </summary>
        public string FormatSignerStatus(Entities.Signer signer, IIdentifierHandler identifierHandler)
        {
            return formatSignerStatus(signer.Status == ActionStatus.Signed ? signer.UpdateDate : null, signer.IsElectronic, identifierHandler,
                signer.RequiredAuthenticationToSignElectronically, signer.Status == ActionStatus.Refused ? signer.UpdateDate : null);
        }
        /// <summary>
        /// Sign-rule users keep separate signature and refusal dates, which are passed as they are;
        /// the auth types come from the rule and are null when the rule is.
        /// </summary>
        public string FormatSignerStatus(SignRuleUser signRuleUser, IIdentifierHandler identifierHandler)
        {
            return formatSignerStatus(signRuleUser.SignatureDate, signRuleUser.IsElectronic, identifierHandler,
                signRuleUser.SignRule?.RequiredAuthenticationToSignElectronically, signRuleUser.RefusalDate);
        }

        /// <summary>
        /// The signature date wins over the refusal date, and with neither the result is Pending.
        /// Auth types are shown only on electronic signatures, each name localized and joined by
        /// ToCommaSeparatedString: a date, then Electronic, then the types in parentheses. A null
        /// or empty type list adds nothing.
        /// </summary>
        private string formatSignerStatus(DateTimeOffset? date, bool isElectronic, IIdentifierHandler identifierHandler, IEnumerable<AuthenticationTypes> authTypes, DateTimeOffset? refusalDate = null)
        {
            var authComplement = "";
            if(authTypes != null && authTypes.Any())
                authComplement = " (" + authTypes.Select(et => reportServiceLocalizer[et.ToString()].ToString()).ToCommaSeparatedString() + ")"; 

            if (date != null)
                return identifierHandler.FormatDate(date.Value) + " - " + (isElectronic ? reportServiceLocalizer["Electronic"] + authComplement : reportServiceLocalizer["Digital"]);
            if (refusalDate != null)
                return $"{identifierHandler.FormatDate(refusalDate.Value)} - {reportServiceLocalizer["Refused"]}";
            return reportServiceLocalizer["Pending"];
        }

        /// <summary>
        /// One CRLF-separated line per Approver action, in flow order.
        /// </summary>
        private string formatDocumentApprovers(Document document)
        {
            var forms = document.FlowActions.OfType<Approver>().Select(formatDocumentApprover);
            return string.Join("\r\n", forms);
        }
        private string formatDocumentApprover(Approver approver)
        {
            IIdentifierHandler identifierHandler = identifierHandlerProvider.GetHandlerOfType(approver.IdentifierType);
            string text = reportName(approver.User);
            string text2 = ((approver.User != null) ? " (" + identifierHandler.GetIdentifierLabel(approver.User, identifierScopeConfig) + ")" : string.Empty);
            // Approvers show only a date when Signed, with no electronic or digital kind; every
            // other status, refusals included, shows Pending.
            return text + text2 + " - " + ((approver.Status == ActionStatus.Signed) ? identifierHandler.FormatDate(approver.UpdateDate) : reportServiceLocalizer["Pending"]);
        }

        /// <summary>
        /// Observers come from Document.Observers, not from FlowActions like signers and approvers.
        /// </summary>
        private string formatDocumentObservers(Document document)
        {
            var formattedValues = document.Observers.Select(formatDocumentObserver);
            return string.Join("\r\n", formattedValues);
        }
        private string formatDocumentObserver(Observer observer)
        {
            (string identifier, string identifierLabel) = GetObserverDisplay(observer);
            // An observer with only an email always has a null label, so the bare email is shown.
            if(!string.IsNullOrEmpty(identifierLabel))
                return identifier + " (" + identifierLabel + ")";

            return identifier;
        }

        /// <summary>
        /// Without a user, the email is returned with no label. With a user, the handler for the
        /// user's default identifier type builds the label, and a missing default identifier passes
        /// a null type to the provider. The name comes from the display-name formatter.
        /// </summary>
        public (string identifier, string identifierLabel) GetObserverDisplay(Observer observer)
        {
            if (observer.User == null)
                return (observer.EmailAddress, null);

            string identifierLabel = identifierHandlerProvider.GetHandlerOfType(observer.User.GetDefaultIdentifier()?.Type)
                .GetIdentifierLabel(observer.User, identifierScopeConfig);
            return (reportName(observer.User), identifierLabel);
        }

        /// <summary>
        /// Localized Yes or No text.
        /// </summary>
        public string FormatBoolean(bool b) => b ? reportServiceLocalizer["Yes"] : reportServiceLocalizer["No"];

        /// <summary>
        /// The key is the enum name with a prefix; a value named X looks up InvoiceStatusX.
        /// </summary>
        public string FormatInvoiceStatus(InvoiceStatus invoiceStatus) => reportServiceLocalizer["InvoiceStatus" + invoiceStatus.ToString()];
        
    }
}
