/*
 * Pairs an identifier with an email address and the time the pair was created.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class IdentifierEmailAddress
{
	private string emailAddress;

	public Guid Id { get; set; }

	[NotMapped]
	public DateTimeOffset CreationDate { get; set; }

	public DateTime CreationDateUtc
	{
		get { return CreationDate.UtcDateTime; }
		set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); }
	}

	[Required]
	[MaxLength(25)]
	public string Identifier { get; set; }

	[Required]
	[MaxLength(200)]
	public string EmailAddress
	{
		get { return emailAddress; }
		// Every assignment passes through DbNormalizeEmail, so the stored value is the normalized
		// form, while null stays null.
		set { emailAddress = value?.DbNormalizeEmail(); }
	}
}
