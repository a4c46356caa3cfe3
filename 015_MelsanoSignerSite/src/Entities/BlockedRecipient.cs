using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// An e-mail address or phone that asked not to receive notifications (unsubscribe).
/// </summary>
public class BlockedRecipient
{
    public int Id { get; set; }

    [MaxLength(200)]
    public string Recipient { get; set; }

    [MaxLength(50)]
    public string Ip { get; set; }

    public DateTimeOffset CreationDate { get; set; }
}
