using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// An amount billed on an invoice, for an entity (e.g. a billing plan or a document).
/// </summary>
public class Charge
{
    public Guid Id { get; set; }

    public int InvoiceId { get; set; }
    public Invoice Invoice { get; set; }

    public ChargeTypes Type { get; set; }

    public DateTimeOffset Date { get; set; }

    public decimal Value { get; set; }

    public string? Description { get; set; }

    public Guid? EntityId { get; set; }

    public EntityTypes? EntityType { get; set; }
}
