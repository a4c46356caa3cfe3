/*
 * A name/value pair whose name, up to 50 characters, is the key and whose value is required.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class Setting {
	[Key]
	[MaxLength(50)]
	public string Name { get; set; }

	[Required]
	public string Value { get; set; }

	public Setting() {
	}
}
