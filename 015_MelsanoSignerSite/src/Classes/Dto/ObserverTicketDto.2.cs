using System;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// A object that identifies a observer on a document
/// </summary>
public class ObserverTicketDto
{
    public Guid DocumentId { get; set; }
    public Guid ObserverId { get; set; }
}
