/*
 * One selectable value inside a SafFeatureType, keyed by a caller-assigned Guid.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class SafFeatureValue {
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Int32 Code { get; set; }

	[Required]
	[MaxLength(255)]
	public String Name { get; set; }

	/// <summary>
	/// Foreign key for Type; together they form the many-to-one side of the SafFeatureType.Values
	/// collection.
	/// </summary>
	public Guid TypeId { get; set; }
	public SafFeatureType Type { get; set; }
}
