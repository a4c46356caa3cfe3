/*
 * Wraps the responses of the managed certificate issue, key generation, SMS confirmation and
 * PIN/PUK change calls into read-only results. Each constructor copies the response's fields once,
 * and nothing can set them afterwards. StartIssueResult is the first step and hands its Session on
 * to the later steps. The two key generation results differ only in how the agreement arrives.
 * Lock states are wrapped in AuthenticationLockState only when the response carries one, so a null
 * stays null.
 */
using System;
using System.Collections.Generic;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.ManagedCertificates;

namespace Melsano.Amplia.Client.CertificateManagement
{
    /// <summary>
    /// Result of starting a managed certificate issue. On success, Session carries the issue on to
    /// key generation and completion.
    /// </summary>
    public class StartIssueResult
    {
        public bool Success { get; }
        public StartIssueManagedCertificateFailures? Failure { get; }
        public bool IsOrderLocked { get; }
        public DateTimeOffset? OrderUnlocksOn { get; }
        public ManagedCertificateIssueSession Session { get; }
        public string CertificateType { get; }
        public string SubjectIdentifier { get; }
        public string SubjectDisplayName { get; }
        public string SubjectEmailAddress { get; }
        public List<ManagedCertificateMetadata> Metadata { get; }
        public PasswordPolicyModel PinPolicy { get; }
        public PasswordPolicyModel PukPolicy { get; }

        /// <summary>
        /// Internal, so only code in the same assembly builds these results, from a response and
        /// the session created for it.
        /// </summary>
        internal StartIssueResult(StartIssueManagedCertificateResponse response, ManagedCertificateIssueSession session)
        {
            Success = response.Success;
            Failure = response.Failure;
            IsOrderLocked = response.IsOrderLocked;
            OrderUnlocksOn = Util.GetTimeFromNow(response.OrderUnlocksIn);
            // The session is dropped on failure, so a caller that checks Session for null cannot
            // carry a failed start on to key generation. For example, Success false with Failure
            // set gives a null Session even if a session object was passed in.
            Session = response.Success ? session : null;
            CertificateType = response.CertificateType;
            SubjectIdentifier = response.SubjectIdentifier;
            SubjectDisplayName = response.SubjectDisplayName;
            SubjectEmailAddress = response.SubjectEmailAddress;
            // Metadata is the response's own list instance, not a copy, so a change made through
            // either object shows in the other.
            Metadata = response.Metadata;
            PinPolicy = response.PinPolicy;
            PukPolicy = response.PukPolicy;
        }
    }

    /// <summary>
    /// Result of key generation (v1): the agreement to sign is given as a download URL.
    /// </summary>
    public class GenerateKeyResult
    {
        public GeneratedOtpClient GeneratedOtpClient { get; }
        public DocumentUrlAndType Agreement { get; }
        public string GeneratedPuk { get; }

        internal GenerateKeyResult(GenerateManagedCertificateKeyResponse response)
        {
            GeneratedOtpClient = response.GeneratedOtpClient;
            Agreement = response.Agreement;
            GeneratedPuk = response.GeneratedPuk;
        }
    }

    /// <summary>
    /// Result of key generation (v2): the agreement to sign comes inline.
    /// </summary>
    public class GenerateKeyResult2
    {
        public GeneratedOtpClient GeneratedOtpClient { get; }
        public DocumentContentAndType Agreement { get; }
        public string GeneratedPuk { get; }

        internal GenerateKeyResult2(GenerateManagedCertificateKeyResponse2 response)
        {
            GeneratedOtpClient = response.GeneratedOtpClient;
            Agreement = response.Agreement;
            GeneratedPuk = response.GeneratedPuk;
        }
    }

    public class ConfirmSmsAuthenticationResult
    {
        public bool Success { get; }
        public ConfirmSmsAuthenticationFailures? Failure { get; }
        public AuthenticationLockState LockState { get; }

        internal ConfirmSmsAuthenticationResult(ConfirmSmsAuthenticationResponse response)
        {
            Success = response.Success;
            Failure = response.Failure;
            // The lock state is wrapped only when the response has one; a response without it
            // leaves LockState null whether Success is true or false.
            LockState = response.LockState != null ? new AuthenticationLockState(response.LockState) : null;
        }
    }

    public class ChangePinPukResult
    {
        /// <summary>
        /// Set when no new PUK was given and Amplia generated one.
        /// </summary>
        public string GeneratedPuk { get; }

        internal ChangePinPukResult(ChangeManagedCertificatePinPukResponse response)
        {
            GeneratedPuk = response.GeneratedPuk;
        }
    }
}
