using System;
using Melsano.DataAnnotations;

namespace Melsano.Psc.Api.AuthorizationRequest
{
    public class AuthorizationStatusModel
    {
        public AuthorizationRequestStatus Status { get; set; }
    }

    public class DirectAuthorizationCompletionModel
    {
        public AuthorizationRequestStatus Status { get; set; }
    }

    /// <summary>
    /// OAuth parameters of an authorization request, as the app shows them.
    /// </summary>
    public class AuthorizationRequestOAuthParamsModel
    {
        public string ResponseType { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public string State { get; set; }
        public int? Lifetime { get; set; }
        public string Scope { get; set; }
        public string CodeChallenge { get; set; }
        public string CodeChallengeMethod { get; set; }
        public string LoginHint { get; set; }
    }

    public class AuthorizationRequestParamsModel
    {
        public AuthorizationRequestVersions Version { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public string UserAgentString { get; set; }
        public string UserAgentBrowser { get; set; }
        public string UserAgentDevice { get; set; }
        public string UserAgentOS { get; set; }
        public string RemoteIpAddress { get; set; }
        public Guid? CertificateId { get; set; }
        public string ResponseType { get; set; }
        public string ClientId { get; set; }
        public int? Lifetime { get; set; }
        public string Scope { get; set; }
    }

    /// <summary>
    /// The user's consent on the phone, with the certificate usage session that signs for it.
    /// </summary>
    public class ConsentData
    {
        public string CertificateUsageSession { get; set; }
        public bool GenerateQrCodeImage { get; set; }
    }

    /// <summary>
    /// A relying party starting an authorization that the user approves on the phone.
    /// </summary>
    public class DirectAuthorizationRequestData
    {
        public string ClientId { get; set; }
        public Guid CertificateId { get; set; }
        public Guid? ManagedCertificateId { get; set; }
        public string Scope { get; set; }
        public int? Lifetime { get; set; }
        public TimeSpan? AmpliaSessionLifetime { get; set; }
        public string CertificateUsageSession { get; set; }
        public bool GenerateQrCodeImage { get; set; }
    }

    public class DirectAuthorizationRequestModel
    {
        public Guid AuthorizationRequestId { get; set; }
        public Uri AuthorizeUrl { get; set; }
        public byte[] AuthorizeQrCodePngBytes { get; set; }
    }
}

namespace Melsano.Psc.Api
{
    /// <summary>
    /// Version of a stored authorization request (V0 has no user or certificate).
    /// </summary>
    public enum AuthorizationRequestVersions
    {
        V0 = 0,
        V1 = 1,
    }

    public enum AuthorizationRequestStatus
    {
        [Code("pending")] Pending = 0,
        [Code("approved")] Approved = 1,
        [Code("authorized")] Authorized = 2,
        [Code("completed")] Completed = 3,
        [Code("not_found")] NotFound = 4,
    }
}
