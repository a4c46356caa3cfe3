/*
 * A hash waiting to be signed for one certificate notification, with the optional resulting
 * signature and its date, plus the document and display texts that go with it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Pki;

namespace Melsano.Psc.Site.Entities;

public class PendingSignature
{
    public Guid Id { get; set; }

    public Guid CertificateNotificationId { get; set; }
    /// <summary>
    /// The context makes this a one-to-one link that is deleted together with its certificate
    /// notification.
    /// </summary>
    public CertificateNotification CertificateNotification { get; set; }

    /// <summary>
    /// The digest algorithm is not stored. It is derived on each read from the byte length of
    /// HashToBeSigned, which therefore has to be set before this property is read.
    /// </summary>
    [NotMapped]
    public DigestAlgorithm DigestAlgorithm => Utils.GetDigestAlgorithmByLength(HashToBeSigned.Length);

    [Required]
    [MaxLength(64 * 2)]
    public byte[] HashToBeSigned { get; set; }

    [MaxLength(1024)]
    public byte[] Signature { get; set; }

    [NotMapped]
    public DateTimeOffset? SignatureDate { get; set; }
    public DateTime? SignatureDateUtc
    {
        get => SignatureDate?.UtcDateTime;
        set => SignatureDate = value.HasValue
            ? new DateTimeOffset(value.Value, TimeSpan.Zero)
            : null;
    }

    [MaxLength(255)]
    public string DocumentContentType { get; set; }

    /// <summary>
    /// This is an optional reference to stored document content, and it sits alongside
    /// DocumentContentType.
    /// </summary>
    public Guid? DocumentContentBlobId { get; set; }

    public string DetailsCard { get; set; }
    public string DisplayIntroductionText { get; set; }
    public string DisplaySuccessMessage { get; set; }
}
