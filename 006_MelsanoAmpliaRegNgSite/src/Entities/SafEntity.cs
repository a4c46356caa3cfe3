/*
 * A stored item with a caller-assigned Guid key, an integer code, a name and a kind that is
 * persisted as a short text code.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class SafEntity {
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Int32 Code { get; set; }

	[NotMapped]
	public SafEntityTypes Type { get; set; }

	[Required]
	[MaxLength(8)]
	public String TypeCode {
		get => Type.GetCode();
		set => Type = value.GetValue<SafEntityTypes>();
	}

	[MaxLength(500)]
	public string Name { get; set; }
}
