/*
 * Data objects passed between the certificate issuing service and its callers. The start result
 * carries either the failure and lock details or a session with subject details and metadata. The
 * session holds the State string that each issuing step reads and replaces. The agreement result
 * holds the document and the hash to sign, and the complete result holds the certificate bytes
 * plus an optional entity and pending signature.
 */
using System.Collections.Specialized;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Site.Entities;
using Melsano.Pki;
using Certificate = Melsano.Amplia.Site.Entities.Certificate;

namespace Melsano.Amplia.Site.Services.CertificateIssuing;

public class CertificateIssuingServiceStartIssueResult
{
    public bool Success { get; set; }
    public CertificateIssuingServiceIssueSession? Session { get; set; }
    public StartIssueManagedCertificateFailures? Failure { get; set; }
    public bool IsOrderLocked { get; set; }
    public DateTimeOffset? OrderUnlocksOn { get; set; }
    /// <summary>
    /// The AmpliaReg service sets this only on success, to the response key size or 2048.
    /// </summary>
    public int KeySize { get; set; }
    public string? CertificateType { get; set; }
    public string? SubjectIdentifier { get; set; }
    public string? SubjectDisplayName { get; set; }
    public string? SubjectEmailAddress { get; set; }
    public string? SubjectMobileNumber { get; set; }
    public NameValueCollection? Metadata { get; set; }
}

public class CertificateIssuingServiceIssueSession
{
    /// <summary>
    /// Settable because GetAgreementAsync overwrites it with the State returned by the remote
    /// service, and CompleteIssueAsync reads that newer value.
    /// </summary>
    public string State { get; set; }

    public CertificateIssuingServiceIssueSession(string state)
    {
        State = state;
    }
}

public class CertificateIssuingServiceGetAgreementResult
{
    public string? ContentType { get; set; }
    public DigestAlgorithmAndValue? Hash { get; set; }
    public byte[]? Content { get; set; }
}

public class CertificateIssuingServiceCompleteIssueResult
{
    public byte[]? Certificate { get; set; }
    public Certificate? Entity { get; set; }
    public PendingSignatureModel? PendingSignature { get; set; }
}
