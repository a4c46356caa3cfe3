/*
 * Turns document, participant and invoice entities into localized display strings for report rows.
 * SetDocumentReportData fills the columns shared by every document row, and
 * SetDocumentWithFlowReportData adds the signature count and the signer, approver and observer
 * lists, each entry on its own CRLF-separated line. Each participant is formatted with the
 * identifier handler that matches its identifier type, taken from the provider, while the
 * document's own dates use the handler the caller passes. Status texts, signature kinds and
 * authentication types are looked up as keys in the ReportService localizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports.Models;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Reports
{
    using Signer = Melsano.Signer.Site.Entities.Signer;

    public class ReportHelper
    {
        private IStringLocalizer<ReportService> _reportServiceLocalizer;
        private IdentifierHandlerProvider _identifierHandlerProvider;
        /// <summary>
        /// Read once from the options at construction and passed to every identifier label lookup.
        /// </summary>
        private readonly IdentifierScopeConfig identifierScopeConfig;

        public ReportHelper(IStringLocalizer<ReportService> reportServiceLocalizer, IdentifierHandlerProvider identifierHandlerProvider, IOptions<IdentifierScopeConfig> identifierScopeConfig)
        {
            _reportServiceLocalizer = reportServiceLocalizer;
            _identifierHandlerProvider = identifierHandlerProvider;
            this.identifierScopeConfig = identifierScopeConfig.Value;
        }

        /// <summary>
        /// Dates are formatted with a null format, leaving the choice to the handler; the status
        /// text is the localizer entry keyed by the document's status code.
        /// </summary>
        public void SetDocumentReportData<T>(Document document, IIdentifierHandler identifierHandler, T model) where T : IDocumentReportRow
        {
            model.Id = document.Id.ToString();
            model.Name = document.Name;
            model.Status = _reportServiceLocalizer[document.StatusCode];
            model.CreationDate = identifierHandler.FormatDate(document.CreationDate, null);
            model.UpdateDate = identifierHandler.FormatDate(document.UpdateDate, null);
            model.CreatedBy = GetCreatorName(document);
            model.CreatorEmailAddress = GetCreatorEmailAddress(document);
            model.CreatorIdentifier = GetCreatorIdentifier(document, identifierHandler);
            model.Organization = GetOrganizationName(document);
        }

        public void SetDocumentWithFlowReportData<T>(Document document, IIdentifierHandler identifierHandler, T model) where T : IDocumentWithFlowReportRow
        {
            // The shared columns are filled first, so a flow row always has them as well.
            SetDocumentReportData<T>(document, identifierHandler, model);
            model.SignaturesCount = GetSignaturesCount(document);
            model.Signers = formatDocumentSigners(document);
            model.Approvers = formatDocumentApprovers(document);
            model.Observers = formatDocumentObservers(document);
        }

        /// <summary>
        /// The subscription name counts as the organization only when the subscription has no
        /// OwnerId; an owned subscription, or one with a null name, yields defaultValue.
        /// </summary>
        public static string GetOrganizationName(Document document, string defaultValue = "")
        {
            return (document.Subscription.OwnerId.HasValue ? null : document.Subscription.Name)
                   ?? defaultValue;
        }

        public static string GetCreatorName(Document document, string defaultValue = "")
        {
            return document.CreatedBy?.Name ?? defaultValue;
        }

        public static string GetCreatorEmailAddress(Document document, string defaultValue = "")
        {
            // Only a User creator has an address; any other creator type, or none, gives
            // defaultValue, while a User with a null address returns null.
            if (document.CreatedBy is not User creator)
                return defaultValue;

            return creator.EmailAddress;
        }

        public static string GetCreatorIdentifier(Document document, IIdentifierHandler identifierHandler, string defaultValue = "")
        {
            // A null or empty identifier skips formatting and returns defaultValue.
            if (document.CreatedBy is not User creator || string.IsNullOrEmpty(creator.Identifier))
                return defaultValue;

            return identifierHandler.Format(creator.Identifier);
        }

        public static int GetSignaturesCount(Document document)
        {
            // Example: one signed Signer, one pending Signer and a SignRule whose three users
            // include two with a signature date sum to 1 + 0 + 2 = 3; other action types add
            // nothing.
            return document.FlowActions.Sum(getSignatureCount);
        }

        private static int getSignatureCount(FlowAction action)
        {
            return action switch
            {
                Signer s => (s.Status ==  ActionStatus.Signed ? 1 : 0),
                SignRule rule => rule.SignRuleUsers.Count(sru => sru.SignatureDate != null),
                _ => 0
            };
        }

        private string formatDocumentSigners(Document document)
        {
            // Plain signers come first in flow order, then every user of every sign rule; with
            // neither, the result is an empty string.
            var signers = document.FlowActions
                                  .OfType<Signer>()
                                  .Select(formatSigner)
                                  .ToList();

            List<string> signRuleUsers = document.FlowActions
                                                 .OfType<SignRule>()
                                                 .SelectMany(rule => rule.SignRuleUsers)
                                                 .Select(formatSignRuleUser)
                                                 .ToList();
            signers.AddRange(signRuleUsers);
            return string.Join("\r\n", signers);
        }

        private string formatSigner(Signer signer)
        {
            // The handler follows the signer's own identifier type, so each line formats its date
            // and label for that signer.
            var handler = _identifierHandlerProvider.GetHandlerOfType(signer.IdentifierType);
            string name = signer.User?.Name;
            string identifierDisplay = signer.User is not null ? $" ({handler.GetIdentifierLabel(signer.User, identifierScopeConfig)})" : string.Empty;
            // Example shape: "Name - Title (label) - status"; a missing title drops its segment,
            // and a missing user leaves the name blank and drops the label.
            return $"{name}{formatSignerTitle(signer.Title)}{identifierDisplay} - {FormatSignerStatus(signer, handler)}";
        }

        private string formatSignRuleUser(SignRuleUser signRuleUser)
        {
            var handler = _identifierHandlerProvider.GetHandlerOfType(signRuleUser.IdentifierType);
            string name = signRuleUser.User?.Name;
            string identifierDisplay = signRuleUser.User is not null ? $" ({handler.GetIdentifierLabel(signRuleUser.User, identifierScopeConfig)})" : string.Empty;
            // The title comes from the sign rule, so all users of one rule show the same title.
            return $"{name}{formatSignerTitle(signRuleUser.SignRule?.Title)}{identifierDisplay} - {FormatSignerStatus(signRuleUser, handler)}";
        }

        private static string formatSignerTitle(string title)
        {
            return !string.IsNullOrEmpty(title)
                ? " - " + title
                : string.Empty;
        }

        public string FormatSignerStatus(Signer signer, IIdentifierHandler identifierHandler)
        {
            // UpdateDate serves as the signature date only while the status is Signed and as the
            // refusal date only while it is Rejected; any other status renders as pending.
            return formatSignerStatus(signer.Status == ActionStatus.Signed ? signer.UpdateDate : null,
                                      signer.IsElectronic,
                                      identifierHandler,
                                      signer.RequiredAuthenticationToSignElectronically,
                                      signer.Status == ActionStatus.Rejected ? signer.UpdateDate : null);
        }

        public string FormatSignerStatus(SignRuleUser signRuleUser, IIdentifierHandler identifierHandler)
        {
            // The rule supplies the authentication types; a user without a rule shows none.
            return formatSignerStatus(signRuleUser.SignatureDate,
                                      signRuleUser.IsElectronic,
                                      identifierHandler,
                                      signRuleUser.SignRule?.RequiredAuthenticationToSignElectronically,
                                      signRuleUser.RefusalDate);
        }

        private string formatSignerStatus(DateTimeOffset? date,
                                          bool isElectronic,
                                          IIdentifierHandler identifierHandler,
                                          IEnumerable<AuthenticationTypes> authTypes,
                                          DateTimeOffset? refusalDate = default)
        {
            var authTypesStr = "";
            // Each authentication type name is a localizer key, and the localized names are joined
            // by ToCommaSeparatedString inside parentheses.
            if (authTypes is not null && authTypes.Any())
            {
                authTypesStr = $" ({authTypes.Select(et => _reportServiceLocalizer[et.ToString()].ToString()).ToCommaSeparatedString()})";
            }

            // A signature date wins over a refusal date, and authentication types are shown only
            // for electronic signatures, e.g. "<date> - Electronic (A, B)" against "<date> -
            // Digital".
            if (date != null)
                return identifierHandler.FormatDate(date.Value) + " - " + (isElectronic ? _reportServiceLocalizer["Electronic"] + authTypesStr : _reportServiceLocalizer["Digital"]);
            if (refusalDate != null)
                return $"{identifierHandler.FormatDate(refusalDate.Value)} - {_reportServiceLocalizer["Refused"]}";
            return _reportServiceLocalizer["Pending"];
        }

        private string formatDocumentApprovers(Document document)
        {
            IEnumerable<string> approvers = document.FlowActions
                                                    .OfType<Approver>()
                                                    .Select(formatDocumentApprover);
            return string.Join("\r\n", approvers);
        }

        private string formatDocumentApprover(Approver approver)
        {
            var handler = _identifierHandlerProvider.GetHandlerOfType(approver.IdentifierType);
            string identifierDisplay = approver.User is not null ? $" ({handler.GetIdentifierLabel(approver.User, identifierScopeConfig)})" : string.Empty;
            // Only the Signed status shows a date, taken from UpdateDate; every other status, a
            // rejection included, shows the localized pending text.
            return approver.User?.Name + identifierDisplay + " - " + (approver.Status == ActionStatus.Signed ? handler.FormatDate(approver.UpdateDate) : _reportServiceLocalizer["Pending"]);
        }

        private string formatDocumentObservers(Document document)
        {
            // Observers come from the document's Observers collection, not from its flow actions.
            return string.Join("\r\n", document.Observers.Select(formatDocumentObserver));
        }

        private string formatDocumentObserver(Observer observer)
        {
            var (name, display) = GetObserverDisplay(observer);
            // Parentheses appear only for a non-empty label, so an observer known only by email
            // prints as the bare address.
            if (!string.IsNullOrEmpty(display))
                return $"{name} ({display})";
            return name;
        }

        public (string Name, string IdentifierDisplay) GetObserverDisplay(Observer observer)
        {
            // An observer without a user account is shown by email address alone, with a null
            // identifier label.
            if (observer.User is null)
                return (observer.EmailAddress, null);

            // The handler is chosen by the type of the user's default identifier, and a null type
            // is passed when the user has none.
            var handler = _identifierHandlerProvider.GetHandlerOfType(observer.User.GetDefaultIdentifier()?.Type);
            string identifierDisplay = handler.GetIdentifierLabel(observer.User, identifierScopeConfig);
            return new(observer.User.Name, identifierDisplay);
        }

        public string FormatBoolean(bool b)
        {
            return b ? _reportServiceLocalizer["Yes"] : _reportServiceLocalizer["No"];
        }

        public string FormatInvoiceStatus(InvoiceStatus invoiceStatus)
        {
            // The key is "InvoiceStatus" followed by the enum member name, so a member named X
            // looks up "InvoiceStatusX".
            return _reportServiceLocalizer["InvoiceStatus" + invoiceStatus.ToString()];
        }
    }
}
