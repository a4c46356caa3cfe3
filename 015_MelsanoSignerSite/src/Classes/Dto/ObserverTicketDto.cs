/*
 * Links one observer to one document.
 */
using System;

namespace Melsano.Signer.Site.Classes.Dto;

public class ObserverTicketDto
{
    public Guid DocumentId { get; set; }
    public Guid ObserverId { get; set; }
}
