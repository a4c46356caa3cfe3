using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A timestamping tier (table TimestampTiers); its providers answer the requests made in it.
/// </summary>
public class TimestampTier : IConfigurableEntity
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	[Required, MaxLength(50)]
	public string Name { get; set; } = default!;
	[MaxLength(100)]
	public string? DisplayName { get; set; }
	/// <summary>
	/// A restricted tier is offered only to subscriptions allowed to use it.
	/// </summary>
	public bool Restricted { get; set; }
}
