/*
 * Full description of one stored instance signature certificate entry: subject, issuer, serial and
 * SHA-256 thumbprint, validity period, holder and company data, upload details, active and expired
 * flags, and the public part as Base64.
 */
using System;

namespace Melsano.Signer.Api.Certificates;

public class InstanceSignatureCertificateDetailsModel
{
    public InstanceSignatureCertificateDetailsModel()
    {
    }

    public Guid EntryId { get; set; }
    public string SubjectDisplayName { get; set; }
    public string SubjectName { get; set; }
    public string IssuerDisplayName { get; set; }
    public string SerialNumber { get; set; }
    public string ThumbprintSha256 { get; set; }
    public DateTimeOffset ValidityStart { get; set; }
    public DateTimeOffset ValidityEnd { get; set; }
    public string HolderName { get; set; }
    public string HolderIdentifier { get; set; }
    public string CompanyName { get; set; }
    public string CompanyIdentifier { get; set; }
    public string EmailAddress { get; set; }
    /// <summary>
    /// Nullable, while both validity dates must always hold a value.
    /// </summary>
    public DateTimeOffset? UploadDate { get; set; }
    public string UploadedByName { get; set; }
    public bool IsActive { get; set; }
    public bool IsExpired { get; set; }
    /// <summary>
    /// Only the public part is carried; the model has no private key or password field.
    /// </summary>
    public string PublicPartBase64 { get; set; }
}
