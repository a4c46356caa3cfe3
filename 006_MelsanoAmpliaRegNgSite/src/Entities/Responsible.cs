/*
 * Stores a contact person with a name, an identifier of up to 11 characters, a birth date and
 * email and phone details, linked to the subscriptions it belongs to.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class Responsible : IPerson, IContact
{
	public Guid Id { get; set; }

	[Required]
	[MaxLength(200)]
	public string Name { get; set; }

	[Required]
	[MaxLength(11)]
	public string Identifier { get; set; }

	public DateTime BirthDate { get; set; }

	[Required]
	[MaxLength(200)]
	public string EmailAddress { get; set; }

	[MaxLength(200)]
	public string? AlternativeEmailAddress { get; set; }

	[Required]
	[MaxLength(25)]
	public string Phone { get; set; }

	[MaxLength(25)]
	public string? AlternativePhone { get; set; }

	public List<Subscription> Subscriptions { get; set; }
}
