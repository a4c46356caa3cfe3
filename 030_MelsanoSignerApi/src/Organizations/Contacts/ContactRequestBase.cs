/*
 * Abstract base for create and update contact requests; Name and EmailAddress are required,
 * Identifier is capped at 256 characters and Phone at 25.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api.Organizations.Contacts
{
	public abstract class ContactRequestBase
	{
		[Required]
		public string Name { get; set; }
		[Required, Email]
		public string EmailAddress { get; set; }
		[MaxLength(256)]
		public string Identifier { get; set; }
		public IdentifierTypes? IdentifierType { get; set; }
		public string Description { get; set; }
		[MaxLength(25)]
		public string Phone { get; set; }
	}
}
