/*
 * Join row linking one notification to one document, holding both foreign keys and their
 * navigation properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities;

public class NotificationDocument
{
    public Guid Id { get; set; }

    public Guid NotificationId { get; set; }
    public Notification Notification { get; set; }

    public Guid DocumentId { get; set; }
    public Document Document { get; set; }
}
