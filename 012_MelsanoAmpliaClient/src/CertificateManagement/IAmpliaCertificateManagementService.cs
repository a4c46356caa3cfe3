/*
 * Declares the client calls for certificates whose key Amplia keeps, grouped by the session each
 * call needs. An issue runs StartIssueAsync, then GenerateKeyAsync or GenerateKey2Async, then
 * CompleteIssueAsync or CompleteIssue2Async, and all of them share the
 * ManagedCertificateIssueSession from the start result. Authentication is either a single OTP
 * sign-in or the three SMS steps. The remaining calls require a ManagedCertificateSession.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.ManagedCertificates;

namespace Melsano.Amplia.Client.CertificateManagement
{
    /// <summary>
    /// The managed certificate API of Amplia (api/managed-certificates): issue with a key kept by
    /// Amplia, authenticate with OTP or SMS plus PIN/PUK, then sign hashes and manage the
    /// credentials within the session obtained.
    /// </summary>
    public interface IAmpliaCertificateManagementService
    {
        /// <summary>
        /// Only GetAsync takes a cancellation token; none of the other calls can be cancelled
        /// through this interface.
        /// </summary>
        Task<ManagedCertificate> GetAsync(Guid managedCertificateId, CancellationToken cancellationToken = default);
        Task<PasswordPoliciesModel> GetPasswordPoliciesAsync(Guid managedCertificateId);

        Task<StartIssueResult> StartIssueAsync(string orderNumber, string issueSecret, string additionalIssueSecret = null);
        Task<GenerateKeyResult> GenerateKeyAsync(ManagedCertificateIssueSession session, string pin, string puk = null);
        Task<GenerateKeyResult2> GenerateKey2Async(ManagedCertificateIssueSession session, string pin, string puk = null);
        Task<ManagedCertificate> CompleteIssueAsync(ManagedCertificateIssueSession session, Guid otpClientId, string otpValue, PinOrPuk pinOrPuk);
        Task<CompleteIssueResult> CompleteIssue2Async(ManagedCertificateIssueSession session, Guid otpClientId, string otpValue, PinOrPuk pinOrPuk);

        Task<AuthenticationResult> SignInOtp(Guid managedCertificateId, Guid otpClientId, string otpValue, PinOrPuk pinOrPuk, TimeSpan? proposedSessionLifetime = null);
        /// <summary>
        /// SMS authentication is three calls on one ManagedCertificateAuthenticationSession: start,
        /// submit the received code, then complete with the PIN or PUK. The last step yields the
        /// same AuthenticationResult type that SignInOtp returns.
        /// </summary>
        Task<ManagedCertificateAuthenticationSession> StartSmsAuthenticationAsync(Guid managedCertificateId, string appHashString = null);
        Task<ConfirmSmsAuthenticationResult> SubmitAuthenticationCodeAsync(ManagedCertificateAuthenticationSession session, string code);
        Task<AuthenticationResult> CompleteSmsAuthenticationAsync(ManagedCertificateAuthenticationSession session, PinOrPuk pinOrPuk, TimeSpan? proposedSessionLifetime = null);

        Task<List<byte[]>> SignHashesAsync(ManagedCertificateSession session, List<DigestAlgorithmAndValueModel> hashes);
        Task<ChangePinPukResult> ChangePinPukAsync(ManagedCertificateSession session, PinOrPuk pinOrPuk, string newPin, string newPuk = null);
        /// <summary>
        /// Changing the SMS number takes two steps: the change session returned here is passed to
        /// ConfirmSmsAuthNumberChangeAsync together with the code.
        /// </summary>
        Task<ManagedCertificateSmsAuthNumberChangeSession> StartSmsAuthNumberChangeAsync(ManagedCertificateSession session, string newSmsAuthNumber, string appHashString = null);
        Task<ConfirmSmsAuthNumberChangeResponse> ConfirmSmsAuthNumberChangeAsync(ManagedCertificateSmsAuthNumberChangeSession session, string code);

        Task<GeneratedOtpClient> CreateOtpClientAsync(ManagedCertificateSession session);
        Task<DateTimeOffset> GetOtpDateAsync(Guid otpClientId);
        Task DeleteOtpClientsAsync(IEnumerable<Guid> otpClientIds);
    }
}
