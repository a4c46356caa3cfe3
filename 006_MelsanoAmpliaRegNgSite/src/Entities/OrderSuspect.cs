using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Entities;

/// <summary>
/// Links an order to a suspect it was matched with (the OrderSuspects table the suspect list by
/// order joins).
/// </summary>
[PrimaryKey(nameof(OrderId), nameof(SuspectId))]
public class OrderSuspect
{
    public Guid OrderId { get; set; }
    public Order Order { get; set; }

    public Guid SuspectId { get; set; }
    public Suspect Suspect { get; set; }
}
