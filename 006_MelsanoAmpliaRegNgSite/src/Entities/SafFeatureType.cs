/*
 * A feature category with a caller-assigned Guid key, a code and a required name, owning the
 * SafFeatureValue rows whose TypeId points back to it.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class SafFeatureType {
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Int32 Code { get; set; }

	[Required]
	[MaxLength(255)]
	public String Name { get; set; }

	public List<SafFeatureValue> Values { get; set; }
}
