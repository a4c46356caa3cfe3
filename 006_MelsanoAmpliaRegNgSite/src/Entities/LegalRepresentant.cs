/*
 * Plain data for a legal representative: identity, contact details, identification document and
 * linked authorities, with data-annotation limits on required fields and lengths.
 */
using Melsano.AmpliaRegNg.Api;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class LegalRepresentant : IPerson, IContact
{

	public Guid Id { get; set; }

	[Required]
	[MaxLength(200)]
	public string Name { get; set; }

	[Required]
	[MaxLength(11)]
	public string Identifier { get; set; }

	/// <summary>
	/// Unlike the dated entities beside it, BirthDate has no offset or UTC companion and is stored
	/// as given.
	/// </summary>
	public DateTime BirthDate { get; set; }

	[Required]
	[MaxLength(25)]
	public string Phone { get; set; }

	[MaxLength(25)]
	public string AlternativePhone { get; set; }

	[Required]
	[MaxLength(200)]
	public string EmailAddress { get; set; }

	[MaxLength(200)]
	public string AlternativeEmailAddress { get; set; }

	[Required]
	[MaxLength(100)]
	public string Responsability { get; set; }

	[Required]
	[MaxLength(20)]
	public string Identification { get; set; }

	[Required]
	[MaxLength(10)]
	public string IdentificationExpediter { get; set; }

	[Required]
	[MaxLength(10)]
	public string IdentificationFederativeUnit { get; set; }

	public List<Authority> Authorities { get; set; }
}
