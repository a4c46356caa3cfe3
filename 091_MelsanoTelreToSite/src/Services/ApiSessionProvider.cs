/*
 * Issues and checks short-lived opaque state strings for the bio API: API sessions, completion
 * tickets, sensitive-data tickets and connection tickets. Each create method stamps ExpiresOn as
 * the current time plus a configured duration, serializes the object and protects it with ASP.NET
 * Core Data Protection under a purpose value chosen per kind. The matching ValidateAndGet methods
 * reverse this with the same purpose and reject any item past its expiry with SessionExpired.
 * Connection tickets use a binary form that is Base64Url encoded. The other kinds go through
 * Serialize/Deserialize with UnprotectExternal.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.TelreTo.Site.Services
{
    public class ApiSessionProvider
    {
        private readonly IDataProtectionProvider dataProtectionProvider;
        private readonly IOptions<AppGeneralConfig> appConfig;
        private readonly IOptions<BioConfig> bioConfig;
        private readonly ITimeProvider timeProvider;

        public ApiSessionProvider(
            IDataProtectionProvider dataProtectionProvider,
            IOptions<AppGeneralConfig> appConfig,
            IOptions<BioConfig> bioConfig,
            ITimeProvider timeProvider)
        {
            this.dataProtectionProvider = dataProtectionProvider;
            this.appConfig = appConfig;
            this.bioConfig = bioConfig;
            this.timeProvider = timeProvider;
        }

        /// <summary>
        /// Copies ids and provider choices from the session and its connection.
        /// FaceAuthenticationProvider is filled only for a BioAuthenticationSession and
        /// FaceLivenessProvider only for an IFaceLivenessSession; otherwise both are null.
        /// </summary>
        public (BioApiSession, string) CreateBioApiSession(BioSession session, BioSessionConnection processor)
        {
            var bioApiSession = new BioApiSession
            {
                SubscriptionId = session.SubscriptionId,
                SessionId = session.Id,
                SessionType = session.Type,
                ConnectionId = processor.Id,
                ConnectionType = processor.Type,
                AgentId = session.AgentId,
                MatchFaceToDocument = session.MatchFaceToDocument,
                FaceAuthenticationProvider = (session as BioAuthenticationSession)?.FaceAuthenticationProvider,
                IdentificationDocumentProvider = session.IdentificationDocumentProvider,
                FaceLivenessProvider = (session as IFaceLivenessSession)?.FaceLivenessProvider,
            };
            // Returns both the populated object and its protected string; if the configured
            // expiration is null, completeSessionCreation falls back to
            // DefaultApiSessionExpiration.
            return completeSessionCreation(bioApiSession, DataProtectionPurposes.BioApiSession, bioConfig.Value.BioApiSessionExpiration);
        }

        public (BioSessionCompleteTicket, string) CreateBioSessionCompleteTicket(Guid sessionId, Guid subscriptionId)
        {
            var ticket = new BioSessionCompleteTicket
            {
                SessionId = sessionId,
                SubscriptionId = subscriptionId,
            };
            return completeSessionCreation(ticket, DataProtectionPurposes.BioSessionCompleteTicket, bioConfig.Value.BioResultApiSessionExpiration);
        }

        public string CreateBioSensitiveDataSession(BioSensitiveDataTicket ticket)
        {
            // Only the protected string is returned, but the caller's ticket instance is still
            // changed, since completeSessionCreation writes ExpiresOn onto it.
            return completeSessionCreation(ticket, DataProtectionPurposes.BioSensitiveDataTicket, bioConfig.Value.BioSensitiveDataTicketExpiration).Item2;
        }

        /// <summary>
        /// Auxiliary tickets get the QR code expiration and every other type the URL expiration;
        /// for example, at 10:00 with a 5-minute QR expiration, an auxiliary ticket expires at
        /// 10:05.
        /// </summary>
        public string CreateBioSessionConnectionTicket(Guid Id, BioSessionConnectionTicketTypes type)
        {
            var ticket = new BioSessionConnectionTicket(Id)
            {
                Type = type,
                ExpiresOn = timeProvider.Now + (
                    type == BioSessionConnectionTicketTypes.AuxiliaryConnectionTicket
                    ? bioConfig.Value.BioSessionQrCodeExpiration
                    : bioConfig.Value.BioSessionUrlExpiration),
            };
            var ticketBytes = ticket.ToByteArray();
            // Base64Url output can be placed in a URL without escaping;
            // ValidateAndGetBioSessionConnectionTicket decodes it with Base64UrlDecode before
            // unprotecting.
            return WebEncoders.Base64UrlEncode(dataProtectionProvider.CreateProtector(DataProtectionPurposes.BioSessionConnectionTicket).Protect(ticketBytes));
        }

        /// <summary>
        /// Mutates the given session's ExpiresOn before protecting, so the returned object and the
        /// string agree. For example, at 12:00 with a null validity and a 30-minute default,
        /// ExpiresOn becomes 12:30.
        /// </summary>
        private (TSession, string) completeSessionCreation<TSession>(TSession session, DataProtectionPurposes dataProtectionPurpose, TimeSpan? validity = null)
            where TSession : ApiSession
        {
            session.ExpiresOn = timeProvider.Now + (validity ?? appConfig.Value.DefaultApiSessionExpiration);
            var state = dataProtectionProvider
                .CreateProtector(dataProtectionPurpose)
                .Protect(session.Serialize());
            return (session, state);
        }

        /// <summary>
        /// Any failure while decoding, unprotecting or parsing becomes BadState with the original
        /// as inner exception. The expiry check sits outside the try, so SessionExpired is not
        /// turned into BadState.
        /// </summary>
        public BioSessionConnectionTicket ValidateAndGetBioSessionConnectionTicket(string state)
        {
            BioSessionConnectionTicket ticket;
            try
            {
                var ticketBytes = dataProtectionProvider
                    .CreateProtector(DataProtectionPurposes.BioSessionConnectionTicket)
                    .Unprotect(WebEncoders.Base64UrlDecode(state));
                ticket = BioSessionConnectionTicket.FromByteArray(ticketBytes);
            }
            catch (Exception ex)
            {
                throw new ApiException(ErrorCodesV2.BadState, "Bad state", ex);
            }
            // The comparison is strict, so a ticket is still accepted at exactly its ExpiresOn
            // instant.
            if (timeProvider.Now > ticket.ExpiresOn)
            {
                throw new ApiException(ErrorCodesV2.SessionExpired, "Session expired");
            }
            return ticket;
        }

        /// <summary>
        /// A null requiredSessionType skips the type check and accepts any session type.
        /// </summary>
        public BioApiSession ValidateAndGetBioApiSession(string state, BioSessionTypes? requiredSessionType = null)
        {
            var session = validateAndGet<BioApiSession>(state, DataProtectionPurposes.BioApiSession, BioApiSession.Deserialize);
            if (requiredSessionType.HasValue && session.SessionType != requiredSessionType)
            {
                throw new ApiException(ErrorCodesV2.BioSessionTypeMismatch, "Bio session type mismatch");
            }
            return session;
        }

        public BioSessionCompleteTicket ValidateAndGetBioCompleteTicket(string state)
        {
            return validateAndGet<BioSessionCompleteTicket>(state, DataProtectionPurposes.BioSessionCompleteTicket, BioSessionCompleteTicket.Deserialize);
        }

        public BioSensitiveDataTicket ValidateAndGetBioSensitiveDataTicket(string state)
        {
            return validateAndGet<BioSensitiveDataTicket>(state, DataProtectionPurposes.BioSensitiveDataTicket, BioSensitiveDataTicket.Deserialize);
        }

        /// <summary>
        /// Null or empty state is rejected as BadState up front. Errors from UnprotectExternal or
        /// the deserializer are not wrapped here and propagate as thrown.
        /// </summary>
        private TSession validateAndGet<TSession>(string state, DataProtectionPurposes dataProtectionPurpose, Func<string, TSession> deserializer)
            where TSession : ApiSession
        {
            if (string.IsNullOrEmpty(state))
            {
                throw new ApiException(ErrorCodesV2.BadState, "State cannot be null");
            }

            var data = dataProtectionProvider
                .CreateProtector(dataProtectionPurpose)
                .UnprotectExternal(state);
            var session = deserializer(data);

            // Same strict comparison as for connection tickets: a session whose ExpiresOn equals
            // Now is still valid.
            if (timeProvider.Now > session.ExpiresOn)
            {
                throw new ApiException(ErrorCodesV2.SessionExpired, "Session expired");
            }

            return session;
        }
    }
}
