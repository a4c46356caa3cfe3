/*
 * Issues and decodes protected tickets that authorize a flow action for a particular recipient or
 * requester. Each single-action issuer builds a FlowActionTicketDto naming one kind of actor
 * (email, application, user, SMS or WhatsApp phone), plus an optional rule user and an expiration,
 * and passes it to the base ProtectAsync under the Tickets folder. The multi-action issuer first
 * issues one email ticket per action, bundles them into a MultiFlowActionTicketDto stored under
 * MultiTickets, and marks the result with a text prefix. Callers use IsMultiActionTicket to choose
 * between DecodeAsync and DecodeMultiAsync, both of which reject expired tickets unless told not
 * to check.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
    public class FlowActionTicketProvider : BaseTicketProvider, IFlowActionTicketProvider
    {
        /// <summary>
        /// The prefix is compared and stripped case-insensitively, so it works in either case.
        /// </summary>
        public const string MultiActionTicketPrefix = "multi-";

        private readonly AppGeneralConfig appGeneralConfig;
        /// <summary>
        /// Also passed to the base class; kept here to raise the expiry error when decoding.
        /// </summary>
        private readonly ExceptionBuilder exceptionBuilder;

        public FlowActionTicketProvider(IDataProtectionProvider dataProtectionProvider,
            ILogger<FlowActionTicketProvider> logger,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IBlobStorage<BlobStorageFolders> blobStorage,
            ExceptionBuilder exceptionBuilder) : base(dataProtectionProvider, logger, blobStorage, exceptionBuilder)
        {
            this.appGeneralConfig = appGeneralConfig.Value;
            this.exceptionBuilder = exceptionBuilder;
        }

        /// <summary>
        /// The date argument is the issue moment, not the expiry: with date 10:00 and 30 configured
        /// minutes the ticket expires at 10:30, and with no date the current time is used.
        /// </summary>
        private DateTimeOffset getExpirationDate(DateTimeOffset? date)
            => (date ?? DateTimeOffset.Now).AddMinutes(appGeneralConfig.FlowActionTicketValidityMinutes);

        /// <summary>
        /// Only RecipientEmail is set among the actor fields; the other issuers fill a different
        /// one, which tells the ticket kinds apart.
        /// </summary>
        public Task<string> IssueEmailTicketAsync(Guid flowActionId, string recipientEmail, Guid? ruleUserId = null, DateTimeOffset? date = null)
        {
            var dto = new FlowActionTicketDto
            {
                FlowActionId = flowActionId,
                RecipientEmail = recipientEmail,
                RuleUserId = ruleUserId,
                ExpirationDate = getExpirationDate(date)
            };
            return ProtectAsync(dto, BlobStorageFolders.Tickets);
        }

        public Task<string> IssueApplicationTicketAsync(Guid flowActionId, Guid requesterApplicationId, Guid? ruleUserId = null, DateTimeOffset? date = null)
        {
            var dto = new FlowActionTicketDto
            {
                FlowActionId = flowActionId,
                RequesterApplicationId = requesterApplicationId,
                RuleUserId = ruleUserId,
                ExpirationDate = getExpirationDate(date)
            };
            return ProtectAsync(dto, BlobStorageFolders.Tickets);
        }

        public Task<string> IssueUserTicketAsync(Guid flowActionId, Guid userId, Guid? ruleUserId = null, DateTimeOffset? date = null)
        {
            var dto = new FlowActionTicketDto
            {
                FlowActionId = flowActionId,
                RequesterUserId = userId,
                RuleUserId = ruleUserId,
                ExpirationDate = getExpirationDate(date)
            };
            return ProtectAsync(dto, BlobStorageFolders.Tickets);
        }

        /// <summary>
        /// The SMS and WhatsApp tickets differ only in PhoneAuthenticationType.
        /// </summary>
        public Task<string> IssueSMSTicketAsync(Guid flowActionId, string recipientPhone, Guid? ruleUserId = null, DateTimeOffset? date = null)
        {
            var dto = new FlowActionTicketDto
            {
                FlowActionId = flowActionId,
                RecipientPhone = recipientPhone,
                PhoneAuthenticationType = TicketPhoneAuthenticationType.SMS,
                RuleUserId = ruleUserId,
                ExpirationDate = getExpirationDate(date)
            };
            return ProtectAsync(dto, BlobStorageFolders.Tickets);
        }

        public Task<string> IssueWhatsappTicketAsync(Guid flowActionId, string recipientPhone, Guid? ruleUserId = null, DateTimeOffset? date = null)
        {
            var dto = new FlowActionTicketDto
            {
                FlowActionId = flowActionId,
                RecipientPhone = recipientPhone,
                PhoneAuthenticationType = TicketPhoneAuthenticationType.Whatsapp,
                RuleUserId = ruleUserId,
                ExpirationDate = getExpirationDate(date)
            };
            return ProtectAsync(dto, BlobStorageFolders.Tickets);
        }

        /// <summary>
        /// All inner tickets share the recipient and date, so they expire together with the bundle;
        /// a repeated FlowActionId makes Dictionary.Add throw, and an empty list yields a bundle
        /// with no tickets.
        /// </summary>
        public async Task<string> IssueMultipleActionInEmailTicketAsync(List<TicketAction> flowActions, string recipientEmail, Guid userId, DateTimeOffset? date = null)
        {
            var tickets = new Dictionary<Guid, string>();
            foreach (var action in flowActions)
            {
                var ticket = await IssueEmailTicketAsync(action.FlowActionId, recipientEmail, action.RuleUserId, date);
                tickets.Add(action.FlowActionId, ticket);
            }
            // userId is stored on the bundle only; the inner tickets carry no requester user.
            var dto = new MultiFlowActionTicketDto
            {
                UserId = userId,
                FlowActions = flowActions,
                RecipientEmail = recipientEmail,
                ExpirationDate = getExpirationDate(date),
                Tickets = tickets
            };
            var multiTicket = await ProtectAsync(dto, BlobStorageFolders.MultiTickets);
            // The prefix is added after protection, so DecodeMultiAsync must strip it before
            // decoding.
            return $"{MultiActionTicketPrefix}{multiTicket}";
        }

        public bool IsMultiActionTicket(string ticket) => ticket.StartsWith(MultiActionTicketPrefix, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Passing ensureValidity false lets callers read a ticket even after its IsExpired reports
        /// true.
        /// </summary>
        public async Task<FlowActionTicketDto> DecodeAsync(string ticket, bool ensureValidity = true)
        {
            var dto = await DecodeAsync<FlowActionTicketDto>(ticket, BlobStorageFolders.Tickets);
            if (ensureValidity && dto.IsExpired)
                throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketExpired);
            return dto;
        }

        public async Task<MultiFlowActionTicketDto> DecodeMultiAsync(string ticket, bool ensureValidity = true)
        {
            // Trims whitespace and removes the prefix wherever it occurs, in any case; input
            // without the prefix passes through unchanged.
            ticket = ticket.Trim().Replace(MultiActionTicketPrefix, string.Empty, StringComparison.OrdinalIgnoreCase);
            var dto = await DecodeAsync<MultiFlowActionTicketDto>(ticket, BlobStorageFolders.MultiTickets);
            if (ensureValidity && dto.IsExpired)
                throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketExpired);
            return dto;
        }
    }
}
