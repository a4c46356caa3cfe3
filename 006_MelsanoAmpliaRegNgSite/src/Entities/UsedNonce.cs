/*
 * Records a nonce of up to 32 characters with an integer key and the instant until which it is
 * kept, stored as a UTC column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class UsedNonce {
	[Key]
	public int Id { get; set; }

	[Required]
	[MaxLength(32)]
	public string Value { get; set; }

	[NotMapped]
	public DateTimeOffset KeepUntil { get; set; }

	/// <summary>
	/// Writing treats the value as UTC; a Local-kind value whose zone offset is not zero makes the
	/// DateTimeOffset constructor throw.
	/// </summary>
	public DateTime KeepUntilUtc {
		get => this.KeepUntil.UtcDateTime;
		set => this.KeepUntil = new DateTimeOffset(value, TimeSpan.Zero);
	}
}
