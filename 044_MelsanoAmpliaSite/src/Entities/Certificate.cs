using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Melsano.Commons.BlobStorage;
using Melsano.DataAnnotations;
using Melsano.Spa.Engine;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.Entities;

/// <summary>
/// A certificate that a CA (<see cref="CA"/>) has signed.
/// </summary>
public class Certificate
{
    [Key]
    public Guid Id { get; set; }

    /// <summary>
    /// The ID of the CA of the current (local) installation that signed this certificate, or referenced it
    /// (the CA of the referenced certificate or a child of it).
    /// </summary>
    public Guid CAId { get; set; }
    /// <summary>
    /// The CA of the current (local) installation that signed this certificate, or referenced it
    /// (the CA of the referenced certificate or a child of it).
    /// </summary>
    public CA CA { get; set; } = null!;
    /// <summary>
    /// (Security concern) - The CA that originally appears in the signer certificate of the certificate.
    /// (Only for information purposes.)
    /// </summary>
    public CA? AssociatedCA { get; set; }

    /// <summary>
    /// ID of the signing key used to sign this certificate. Set to null if the signing ceremony has not been completed.
    /// </summary>
    public Guid? KeyId { get; set; }
    /// <summary>
    /// Signing key used to sign this certificate. Null if the signing ceremony has not been completed.
    /// </summary>
    public SigningKey Key { get; set; } =null!;

    /// <summary>
    /// Kind of the certificate.
    /// </summary>
    [NotMapped]
    public Melsano.Amplia.Api.CertificateKinds Kind { get; set; }
    /// <summary>
    /// Kind of the certificate (ex: 'CA'), as an encoded, durable value
    /// </summary>
    [Required]
    [MaxLength(2)]
    public string KindCode
    {
        // Only this code column is stored. Changing the enum-to-code mapping would make existing
        // rows decode as a different Kind or fail to decode.
        get => EnumEncoding.GetCode(Kind);
        set => Kind = EnumEncoding.GetValue<Melsano.Amplia.Api.CertificateKinds>(value);
    }

    /// <summary>
    /// Format of the certificate (ex: 'p7c').
    /// Null when it does not apply.
    /// </summary>
    [NotMapped]
    public Melsano.Amplia.Api.CertificateFormats? Format { get; set; }
    /// <summary>
    /// Format of the certificate (ex: 'p7c'), as an encoded value
    /// </summary>
    [MaxLength(8)]
    public string? FormatCode
    {
        // A null Format round-trips as a null column, and a non-null Format is stored as its
        // encoded code.
        get => Format.HasValue ? EnumEncoding.GetCode(Format.Value) : null;
        set => Format = value == null ? null : EnumEncoding.GetValue<Melsano.Amplia.Api.CertificateFormats>(value);

    }

    [Required]
    [MaxLength(200)]
    public string SubjectName { get; set; } = null!;

    [MaxLength(200)]
    public string? Alias { get; set; }
    [Required]
    [MaxLength(40)]
    public string SerialNumber { get; set; } = null!;
    public int? Number { get; set; }

    /// <summary>
    /// A list of keywords for searching purposes (ex: agency code)
    /// </summary>
    [NotMapped]
    public List<string> Keywords { get; set; } = null!;
    public string KeywordsJson
    {
        // A null Keywords list is stored as an empty JSON array, so the column always holds valid
        // JSON.
        get => JsonConvert.SerializeObject(Keywords ?? new List<string>());
        // A null or empty column loads as an empty list, so Keywords is never null after
        // materialization.
        set => Keywords = string.IsNullOrEmpty(value) == false ? Classes.Util.DecodeKeywordsJson(value) : new List<string>();
    }

    [NotMapped]
    public DateTimeOffset DateIssued { get; set; }
    /// <summary>
    /// All three date columns are stored as UTC and reloaded with a zero offset, so the original
    /// offset is not kept.
    /// </summary>
    public DateTime DateIssuedUtc { get => DateIssued.UtcDateTime; set => DateIssued = new DateTimeOffset(value, TimeSpan.Zero); }
    [NotMapped]
    public DateTimeOffset DateEffective { get; set; }
    public DateTime DateEffectiveUtc { get => DateEffective.UtcDateTime; set => DateEffective = new DateTimeOffset(value, TimeSpan.Zero); }
    [NotMapped]
    public DateTimeOffset DateExpires { get; set; }
    public DateTime DateExpiresUtc { get => DateExpires.UtcDateTime; set => DateExpires = new DateTimeOffset(value, TimeSpan.Zero); }
    /// <summary>
    /// This is <b>NOT</b> the <i>definitive</i> date revoked. So <b><i>do not use</i></b> this to check if a certificate is revoked.
    /// <br/><br/>
    /// This is <b>NOT</b> enough to check if a certificate is revoked.
    /// <br/>
    /// Use method <see cref="IsCurrentlyRevoked(ITimeProvider,out DateTimeOffset)"/> instead, or
    /// extension methods <see cref="IQueryableExtensions.WhereIsRevoked{Certificate}(IQueryable{Certificate}, ITimeProvider)"/>
    /// or <see cref="IQueryableExtensions.WhereIsNotRevoked{Certificate}(IQueryable{Certificate}, ITimeProvider)"/>
    /// for queries of a list of certificates.
    /// <br/><br/>
    /// Sometimes required for db queries alone. Do not use this in code.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? DateRevokedExplicitly
    {
        [Obsolete("Checking if this property is filled is not enough to know if a certificate is revoked. Use method 'IsCurrentlyRevoked()' instead or, if performing a query, use extension methods 'WhereIsRevoked()' or 'WhereIsNotRevoked()'.")]
        get;
        set;
    }
    /// <summary>
    /// <inheritdoc cref="DateRevokedExplicitly"/>
    /// </summary>
    public DateTime? DateRevokedUtc
    {
        // The getter is marked obsolete so that only the database mapping reads the raw date. Code
        // must use IsCurrentlyRevoked.
        [Obsolete("Checking if this property is filled is not enough to know if a certificate is revoked. Use method 'IsCurrentlyRevoked()' instead or, if performing a query, use extension methods 'WhereIsRevoked()' or 'WhereIsNotRevoked()'.")]
        get => DateRevokedExplicitly?.UtcDateTime;

        // Clearing the column clears DateRevokedExplicitly. That alone does not un-revoke a
        // pending certificate past its DateEffective.
        set => DateRevokedExplicitly = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
    }


    /// <summary>
    /// Length, in bytes, of the certificate (if it's a p7c, or the file of certificates sent by the user (if it's a website certificate)
    /// </summary>
    public int ContentLength { get; set; }
    /// <summary>
    /// Checksum of the certificate (if it's a p7c, or the file of certificates sent by the user (if it's a website certificate)
    /// </summary>
    [Required]
    [MaxLength(32)]
    public string ContentDigest { get; set; } = null!;

    /// <summary>
    /// Sets both <see cref="ContentLength"/> and <see cref="ContentDigest"/> properties
    /// </summary>
    /// <param name="contentInfo">Length and Digest of the certificate</param>
    public void SetContentInfo(ContentInfo contentInfo)
    {
        // Length and digest are set together so that they always describe the same content.
        ContentLength = contentInfo.Length;
        ContentDigest = contentInfo.Digest;
    }

    /// <summary>
    /// If this cert is a (issuer) CA (it has a p7c stored and cert.FormatCode is p7c).
    /// </summary>
    public bool IsCA { get; set; }

    /// <summary>
    /// Nullable, so rows can leave this unset as well as true or false.
    /// </summary>
    public bool? IsFinalCA { get; set; }

    /// <summary>
    /// Utility property
    /// </summary>
    [NotMapped]
    public bool HasSignedAgreement => AgreementSignature != null;

    /// <summary>
    /// Length, in bytes, of the signed agreement. Filled when the agreement is signed.
    /// </summary>
    public long? AgreementContentLength { get; set; }

    /// <summary>
    /// Checksum of the signed agreement. Filled when the agreement is signed.
    /// </summary>
    [MaxLength(40)]
    public string? AgreementContentChecksum { get; set; }

    /// <summary>
    /// Sets both <see cref="AgreementContentLength"/> and <see cref="AgreementContentChecksum"/> properties
    /// </summary>
    /// <param name="blobInfo">Length and Digest of the agreement</param>
    public void SetAgreementInfo(BlobInfo blobInfo)
    {
        // Set together with AgreementContentType and AgreementSignature when the agreement is
        // signed.
        AgreementContentLength = blobInfo.Length;
        AgreementContentChecksum = blobInfo.Checksum;
    }

    /// <summary>
    /// Mime type of the blob. Filled when the agreement is signed.
    /// </summary>
    [MaxLength(50)]
    public string? AgreementContentType { get; set; }

    /// <summary>
    /// Hash (digest) of the CA Agreement, saved before it's signed.
    /// </summary>
    [MaxLength(64)]
    public byte[]? AgreementToSignHash { get; set; }

    /// <summary>
    /// Signature of the agreement. Filled when the agreement is signed.
    /// </summary>
    [MaxLength(512)]
    public byte[]? AgreementSignature { get; set; }

    /// <summary>
    /// Certificates pending approval are considered revoked once their validity period has started.
    /// <br/>
    /// When consulting this object in the database, it must be checked with the current time
    /// 
    /// <see cref="IsCA"/>
    /// <see cref="IsCurrentlyRevoked(ITimeProvider, out DateTimeOffset)"/>
    /// <see cref="IsCurrentlyExpired(ITimeProvider)"/>
    /// <see cref="DateEffective"/>
    /// </summary>
    public bool IsPendingApproval { get; set; }

    /// <summary>Tells if this certificate has expired at the moment</summary>
    /// <param name="timeProvider">The Time Provider (normally injected with FromServices attribute)</param>
    /// <returns></returns>
    public bool IsCurrentlyExpired(ITimeProvider timeProvider) => timeProvider.Now > this.DateExpires;
    /// <summary>Tells if this certificate's validity period has already started and hasn't reached the expiration date, and it's not revoked</summary>
    /// <param name="timeProvider">The Time Provider (normally injected with FromServices attribute)</param>
    /// <returns></returns>
    public bool IsCurrentlyValid(ITimeProvider timeProvider) =>
        timeProvider.Now >= this.DateEffective
        && IsCurrentlyExpired(timeProvider) == false
        && IsCurrentlyRevoked(timeProvider) == false;

    /// <summary>Tells if this certificate has been revoked.</summary>
    /// <param name="timeProvider">The Time Provider (normally injected with FromServices attribute)</param>
    /// <returns></returns>
    public bool IsCurrentlyRevoked(ITimeProvider timeProvider) => IsCurrentlyRevoked(timeProvider, out _);

    /// <summary>Tells if this certificate has been revoked.</summary>
    /// <param name="timeProvider">The Time Provider (normally injected with FromServices attribute)</param>
    /// <param name="dateRevoked">The date this certificate has been revoked (if it has been)</param>
    public bool IsCurrentlyRevoked(ITimeProvider timeProvider, out DateTimeOffset dateRevoked)
    {
#pragma warning disable CS0618 // Type or member is obsolete
        // An explicit revocation date takes precedence over the pending-approval rule. A revoked
        // certificate that is still pending reports the explicit date, not DateEffective.
        if (DateRevokedExplicitly != null)
        {
            dateRevoked = DateRevokedExplicitly.Value;
            return true;
        }
#pragma warning restore CS0618 // Type or member is obsolete

        // A pending certificate only counts as revoked from DateEffective onward. Before that, it
        // is neither revoked nor valid.
        if (IsPendingApproval && timeProvider.Now >= DateEffective)
        {
            // Pending certificates are treated as revoked as of the start of their validity. With
            // DateEffective at 10:00 and Now at 12:00, dateRevoked is 10:00.
            dateRevoked = this.DateEffective;
            return true;
        }

        // Callers must ignore dateRevoked when the result is false.
        dateRevoked = default;
        return false;
    }

    /// <summary>Gets the date this certificate has been revoked (throws exception if it hasn't been)</summary>
    /// <param name="timeProvider">The Time Provider (normally injected with FromServices attribute)</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">If the certificate is not revoked</exception>
    public DateTimeOffset GetDateRevoked(ITimeProvider timeProvider)
    {
        // The date comes from the same rules as IsCurrentlyRevoked, so pending approval counts
        // here too.
        if (IsCurrentlyRevoked(timeProvider, out var dateRevoked) == false)
            throw new InvalidOperationException($"The certificate {Id} is not revoked");

        return dateRevoked;
    }
}
