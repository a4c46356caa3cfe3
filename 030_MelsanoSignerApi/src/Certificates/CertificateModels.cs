using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Certificates;

public class CertificateModel
{
    public Guid Id { get; set; }
    public string HolderName { get; set; }
    public string HolderIdentifier { get; set; }
    public IdentifierTypes? IdentifierType { get; set; }
    public string CompanyName { get; set; }
    public string CompanyIdentifier { get; set; }
    public string CertificateAuthority { get; set; }
    public string Thumbprint { get; set; }
    public string SerialNumber { get; set; }
    public DateTimeOffset ValidityStartDate { get; set; }
    public DateTimeOffset ValidityEndDate { get; set; }
    public bool IsHsm { get; set; }
    public int TotalUses { get; set; }
    public DateTimeOffset? LastUsedDate { get; set; }
    public Guid? SignatureImageId { get; set; }
}

public class CreateCertificateRequest
{
    public UploadModel Certificate { get; set; }
}

public class CertificateOptionsResponse
{
    /// <summary>
    /// The cloud certificate providers offered for the signer (none when trust services are off).
    /// </summary>
    public TrustServiceProviders.TspSessionModel TspSession { get; set; }
}

public class CAOrderModel
{
    public DateTime? BirthDate { get; set; }
    public string Cpf { get; set; }
    public string EmailAddress { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string PhoneNumber { get; set; }
}

public class CAOrderSummary
{
    public Guid Id { get; set; }
}

public class ImportHsmCertificatesRequest
{
    /// <summary>
    /// The user's HSM account and its PIN, whose certificates are imported.
    /// </summary>
    public string UserId { get; set; }
    public string Pin { get; set; }
}

public class ImportHsmCertificateResult
{
    public CertificateModel Certificate { get; set; }
}

public class AttributeCertificateModel
{
    public Guid Id { get; set; }
    public string Alias { get; set; }
}

public class IssueCACertificateRequest
{
    /// <summary>
    /// The user's pending CA order, and the PIN protecting the HSM key the certificate is issued for.
    /// </summary>
    public Guid OrderId { get; set; }
    public string Pin { get; set; }
}

public class IssueLocalCAHsmCertificateRequest
{
    /// <summary>
    /// The PIN protecting the HSM key the certificate is issued for.
    /// </summary>
    public string Pin { get; set; }
}
