/*
 * Client for Amplia's managed certificate API: issuing a certificate, authenticating by OTP or
 * SMS, signing hashes, changing PIN/PUK and SMS number, and managing OTP clients. Plain lookups go
 * straight through the service's RestClient, while every stateful step goes through postAsync or
 * SendSessionRequestAsync with a session object. The flows chain these sessions. StartIssueAsync
 * creates the issue session that the key generation and completion calls take. SignInOtp and
 * CompleteSmsAuthenticationAsync yield the ManagedCertificateSession that signing and PIN changes
 * need. StartSmsAuthenticationAsync and StartSmsAuthNumberChangeAsync return the sessions for
 * their follow-up calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.RestClient;

namespace Melsano.Amplia.Client.CertificateManagement
{
    /// <summary>
    /// Calls the managed certificate endpoints through an AmpliaService. Each step sends the
    /// session state it was given (X-Session-State) and keeps the state Amplia returns.
    /// </summary>
    internal class AmpliaCertificateManagementService : IAmpliaCertificateManagementService
    {
        /// <summary>
        /// Relative to the RestClient's base address. The v2 issue routes and the OTP client routes
        /// are written out in full instead of being built from it.
        /// </summary>
        private const string BaseUri = "api/managed-certificates";
        private readonly AmpliaService service;

        public AmpliaCertificateManagementService(AmpliaService service)
        {
            this.service = service;
        }

        public async Task<ManagedCertificate> GetAsync(Guid managedCertificateId, CancellationToken cancellationToken = default)
        {
            var response = await service.RestClient.GetAsync($"{BaseUri}/{managedCertificateId}", cancellationToken).ConfigureAwait(false);
            // Wraps the raw model in the client-side ManagedCertificate; CompleteIssueAsync and
            // CompleteIssue2Async do the same.
            return new ManagedCertificate(await response.Content.ReadAsAsyncP<ManagedCertificateModel>().ConfigureAwait(false));
        }

        public async Task<PasswordPoliciesModel> GetPasswordPoliciesAsync(Guid managedCertificateId)
        {
            var response = await service.RestClient.GetAsync($"{BaseUri}/{managedCertificateId}/password-policies").ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<PasswordPoliciesModel>().ConfigureAwait(false);
        }

        public async Task<StartIssueResult> StartIssueAsync(string orderNumber, string issueSecret, string additionalIssueSecret = null)
        {
            // A fresh session with nothing to check yet, so unlike the later steps this one skips
            // CheckApiSession. The same object comes back in StartIssueResult and is what the key
            // generation and completion calls take.
            var session = new ManagedCertificateIssueSession();
            var request = new StartIssueManagedCertificateRequest
            {
                OrderNumber = orderNumber,
                IssueSecret = issueSecret,
                AdditionalIssueSecret = additionalIssueSecret
            };
            var response = await postAsync(session, BaseUri, request).ConfigureAwait(false);
            var model = await response.Content.ReadAsAsyncP<StartIssueManagedCertificateResponse>().ConfigureAwait(false);
            return new StartIssueResult(model, session);
        }

        public async Task<GenerateKeyResult> GenerateKeyAsync(ManagedCertificateIssueSession session, string pin, string puk = null)
        {
            // Every method that receives a session from the caller runs CheckApiSession on it
            // before sending anything.
            service.CheckApiSession(session);
            var response = await postAsync(session, $"{BaseUri}/key-generation", new GenerateManagedCertificateKeyRequest { Pin = pin, Puk = puk }).ConfigureAwait(false);
            return new GenerateKeyResult(await response.Content.ReadAsAsyncP<GenerateManagedCertificateKeyResponse>().ConfigureAwait(false));
        }

        public async Task<GenerateKeyResult2> GenerateKey2Async(ManagedCertificateIssueSession session, string pin, string puk = null)
        {
            service.CheckApiSession(session);
            // Same request body as GenerateKeyAsync, but the v2 route answers with
            // GenerateManagedCertificateKeyResponse2, which is wrapped in GenerateKeyResult2.
            var response = await postAsync(session, $"api/v2/managed-certificates/key-generation", new GenerateManagedCertificateKeyRequest { Pin = pin, Puk = puk }).ConfigureAwait(false);
            return new GenerateKeyResult2(await response.Content.ReadAsAsyncP<GenerateManagedCertificateKeyResponse2>().ConfigureAwait(false));
        }

        public async Task<ManagedCertificate> CompleteIssueAsync(ManagedCertificateIssueSession session, Guid otpClientId, string otpValue, PinOrPuk pinOrPuk)
        {
            service.CheckApiSession(session);
            // No session lifetime is proposed during issuance, so toOtpRequest gets null for it.
            var response = await postAsync(session, $"{BaseUri}/completion", toOtpRequest(otpClientId, otpValue, pinOrPuk, null)).ConfigureAwait(false);
            return new ManagedCertificate(await response.Content.ReadAsAsyncP<ManagedCertificateModel>().ConfigureAwait(false));
        }

        public async Task<CompleteIssueResult> CompleteIssue2Async(ManagedCertificateIssueSession session, Guid otpClientId, string otpValue, PinOrPuk pinOrPuk)
        {
            service.CheckApiSession(session);
            var response = await postAsync(session, $"api/v2/managed-certificates/completion", toOtpRequest(otpClientId, otpValue, pinOrPuk, null)).ConfigureAwait(false);
            var model = await response.Content.ReadAsAsyncP<CompleteIssueManagedCertificateResponse>().ConfigureAwait(false);
            // The v2 completion returns the certificate together with PendingSignature, and
            // CompleteIssueResult carries both.
            return new CompleteIssueResult(new ManagedCertificate(model.Certificate), model.PendingSignature);
        }

        public async Task<AuthenticationResult> SignInOtp(Guid managedCertificateId, Guid otpClientId, string otpValue, PinOrPuk pinOrPuk, TimeSpan? proposedSessionLifetime = null)
        {
            // The new session is the one sent with the OTP request. It is handed to the caller
            // only when model.Success is true, so a failed sign-in returns an AuthenticationResult
            // with a null session.
            var session = new ManagedCertificateSession();
            var response = await postAsync(session, $"{BaseUri}/{managedCertificateId}/otp-auth", toOtpRequest(otpClientId, otpValue, pinOrPuk, proposedSessionLifetime)).ConfigureAwait(false);
            var model = await response.Content.ReadAsAsyncP<ManagedCertificateAuthenticationResponse>().ConfigureAwait(false);
            return new AuthenticationResult(model, model.Success ? session : null);
        }

        public async Task<ManagedCertificateAuthenticationSession> StartSmsAuthenticationAsync(Guid managedCertificateId, string appHashString = null)
        {
            var session = new ManagedCertificateAuthenticationSession();
            // The response body is not read. The returned session is what
            // SubmitAuthenticationCodeAsync and CompleteSmsAuthenticationAsync need next.
            await postAsync(session, $"{BaseUri}/{managedCertificateId}/sms-auth", new StartSmsAuthenticationRequest { AppHashString = appHashString }).ConfigureAwait(false);
            return session;
        }

        public async Task<ConfirmSmsAuthenticationResult> SubmitAuthenticationCodeAsync(ManagedCertificateAuthenticationSession session, string code)
        {
            service.CheckApiSession(session);
            var response = await postAsync(session, $"{BaseUri}/sms-auth/code", new ConfirmSmsAuthenticationRequest { Code = code }).ConfigureAwait(false);
            return new ConfirmSmsAuthenticationResult(await response.Content.ReadAsAsyncP<ConfirmSmsAuthenticationResponse>().ConfigureAwait(false));
        }

        public async Task<AuthenticationResult> CompleteSmsAuthenticationAsync(ManagedCertificateAuthenticationSession session, PinOrPuk pinOrPuk, TimeSpan? proposedSessionLifetime = null)
        {
            service.CheckApiSession(session);
            // Two sessions are in play: the authentication session is sent, and newSession is
            // passed as the destination. On success, newSession becomes the
            // ManagedCertificateSession returned to the caller.
            var newSession = new ManagedCertificateSession();
            // pinOrPuk may be null, in which case both Pin and Puk go out as null.
            var request = new CompleteSmsAuthenticationRequest { Pin = pinOrPuk?.Pin, Puk = pinOrPuk?.Puk, ProposedSessionLifetime = proposedSessionLifetime };
            var response = await postAsync(session, $"{BaseUri}/sms-auth/completion", request, newSession).ConfigureAwait(false);
            var model = await response.Content.ReadAsAsyncP<ManagedCertificateAuthenticationResponse>().ConfigureAwait(false);
            return new AuthenticationResult(model, model.Success ? newSession : null);
        }

        public async Task<List<byte[]>> SignHashesAsync(ManagedCertificateSession session, List<DigestAlgorithmAndValueModel> hashes)
        {
            service.CheckApiSession(session);
            var response = await postAsync(session, $"{BaseUri}/hashes", new UseManagedCertificateRequest { Hashes = hashes }).ConfigureAwait(false);
            var model = await response.Content.ReadAsAsyncP<UseManagedCertificateResponse>().ConfigureAwait(false);
            // Returns the SignedHashes list from the response model as it is, with no client-side
            // wrapping.
            return model.SignedHashes;
        }

        public async Task<ChangePinPukResult> ChangePinPukAsync(ManagedCertificateSession session, PinOrPuk pinOrPuk, string newPin, string newPuk = null)
        {
            service.CheckApiSession(session);
            // The old values come from pinOrPuk; a null pinOrPuk sends both as null.
            var request = new ChangeManagedCertificatePinPukRequest { OldPin = pinOrPuk?.Pin, OldPuk = pinOrPuk?.Puk, NewPin = newPin, NewPuk = newPuk };
            var response = await postAsync(session, $"{BaseUri}/pin-puk", request).ConfigureAwait(false);
            return new ChangePinPukResult(await response.Content.ReadAsAsyncP<ChangeManagedCertificatePinPukResponse>().ConfigureAwait(false));
        }

        public async Task<ManagedCertificateSmsAuthNumberChangeSession> StartSmsAuthNumberChangeAsync(ManagedCertificateSession session, string newSmsAuthNumber, string appHashString = null)
        {
            service.CheckApiSession(session);
            var changeSession = new ManagedCertificateSmsAuthNumberChangeSession();
            var request = new StartSmsAuthNumberChangeRequest { NewSmsAuthNumber = newSmsAuthNumber, AppHashString = appHashString };
            // The signed-in session authorizes the call. changeSession is passed as the
            // destination and returned for ConfirmSmsAuthNumberChangeAsync.
            await postAsync(session, $"{BaseUri}/sms-auth-number", request, changeSession).ConfigureAwait(false);
            return changeSession;
        }

        public async Task<ConfirmSmsAuthNumberChangeResponse> ConfirmSmsAuthNumberChangeAsync(ManagedCertificateSmsAuthNumberChangeSession session, string code)
        {
            service.CheckApiSession(session);
            var response = await postAsync(session, $"{BaseUri}/sms-auth-number/confirmation", new ConfirmSmsAuthNumberChangeRequest { Code = code }).ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<ConfirmSmsAuthNumberChangeResponse>().ConfigureAwait(false);
        }

        public async Task<GeneratedOtpClient> CreateOtpClientAsync(ManagedCertificateSession session)
        {
            service.CheckApiSession(session);
            // No body is sent, so instead of postAsync the request is only configured with the
            // POST method through the builder overload.
            var response = await service.SendSessionRequestAsync(session, $"{BaseUri}/otp-client", r => r.WithMethod(HttpMethod.Post)).ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<GeneratedOtpClient>().ConfigureAwait(false);
        }

        public async Task<DateTimeOffset> GetOtpDateAsync(Guid otpClientId)
        {
            // Needs no session, because OTP clients are addressed by id under api/otp-clients.
            var response = await service.RestClient.GetAsync($"api/otp-clients/{otpClientId}/date").ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<DateTimeOffset>().ConfigureAwait(false);
        }

        public async Task DeleteOtpClientsAsync(IEnumerable<Guid> otpClientIds)
        {
            // ToList enumerates the ids once before sending, and a null sequence throws
            // ArgumentNullException before any request is made.
            var request = new HttpRequestMessage().WithMethod(HttpMethod.Delete).WithJsonContent(new DeleteOtpClientsRequest { OtpClientIds = otpClientIds.ToList() });
            await service.RestClient.SendAsync("api/otp-clients", request).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by issue completion and OTP sign-in. The ?. operators turn a null pinOrPuk into
        /// null Pin and Puk.
        /// </summary>
        private static OtpAuthenticationRequest toOtpRequest(Guid otpClientId, string otpValue, PinOrPuk pinOrPuk, TimeSpan? proposedSessionLifetime)
        {
            return new OtpAuthenticationRequest
            {
                OtpClientId = otpClientId,
                OtpValue = otpValue,
                Pin = pinOrPuk?.Pin,
                Puk = pinOrPuk?.Puk,
                ProposedSessionLifetime = proposedSessionLifetime
            };
        }

        /// <summary>
        /// Every JSON POST in this class goes through here. The body is serialized with
        /// WithJsonContent, and the cancellation token passed is default. destinationSession is
        /// forwarded unchanged and stays null unless the caller opens a new session.
        /// </summary>
        private Task<HttpResponseMessage> postAsync<T>(ApiSession session, string uri, T body, ApiSession destinationSession = null)
        {
            var request = new HttpRequestMessage().WithMethod(HttpMethod.Post).WithJsonContent(body);
            return service.SendSessionRequestAsync(session, uri, request, default, destinationSession);
        }
    }
}
