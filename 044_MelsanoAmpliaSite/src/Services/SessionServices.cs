/*
 * Defines session state objects serialized to JSON with short property names, each inheriting an
 * expiry and an optional subscription id from ApiSession. The issue, authentication, operation and
 * number-change sessions add the fields each flow carries. The number-change session extends the
 * operation session, so it also keeps the certificate id and key store token.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Services.CertificateIssuing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.Services;

public class ApiSession
{
    [JsonProperty("exp")]
    public DateTimeOffset ExpiresOn { get; set; }

    [JsonProperty("sub")]
    public Guid? SubscriptionId { get; set; }
}


#region Session classes



public class ManagedCertificateIssueSession : ApiSession
{
    [JsonIgnore]
    public CertificateIssuingServiceIssueSession IssuingServiceSession { get; set; }

    /// <summary>
    /// Property exists exclusively for serialization purposes.
    /// </summary>
    [JsonProperty("iss")]
    public string IssuingServiceSessionState
    {
        // The issuing service session is not serialized directly; only its State string is written
        // under "iss". Reading it back rebuilds the object from that string, and null gives a null
        // session.
        get => IssuingServiceSession?.State;

        set => IssuingServiceSession = value != null ? new CertificateIssuingServiceIssueSession(value) : null;
    }

    [JsonProperty("cid")]
    public Guid ManagedCertificateId { get; set; }

    [JsonProperty("kid")]
    public Guid KeyId { get; set; }

    [JsonProperty("ksz")]
    public int KeySize { get; set; }
    
    [JsonProperty("agh")]
    public DigestAlgorithmAndValueModel AgreementHash { get; set; }
    
    [JsonProperty("ord")]
    public string OrderNumber { get; set; }

    [JsonProperty("ctp")]
    public string CertificateType { get; set; }

    [JsonProperty("sid")]
    public string SubjectIdentifier { get; set; }

    [JsonProperty("sdn")]
    public string SubjectDisplayName { get; set; }

    [JsonProperty("smn")]
    public string SubjectMobileNumber { get; set; }

    /// <summary>
    /// Maps each metadata key to a list of values, so one key may hold several entries.
    /// </summary>
    [JsonProperty("met")]
    public Dictionary<string, List<string>> Metadata { get; set; }
}

public class ManagedCertificateAuthenticationSession : ApiSession
{
    [JsonProperty("cid")]
    public Guid ManagedCertificateId { get; set; }

    [JsonProperty("cod")]
    public string Code { get; set; }

    /// <summary>
    /// Kept alongside Code so the session records whether that code has been confirmed.
    /// </summary>
    [JsonProperty("ccf")]
    public bool CodeConfirmed { get; set; }
}

public class ManagedCertificateOperationSession : ApiSession
{
    [JsonProperty("cid")]
    public Guid ManagedCertificateId { get; set; }

    [JsonProperty("kst")]
    public string KeyStoreToken { get; set; }
}

public class ManagedCertificateSmsAuthNumberChangeSession : ManagedCertificateOperationSession
{
    [JsonProperty("cod")]
    public string Code { get; set; }

    [JsonProperty("num")]
    public string NewNumber { get; set; }
}

#endregion
