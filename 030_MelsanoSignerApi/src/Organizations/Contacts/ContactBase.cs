/*
 * Contact fields shared by ContactModel and ParticipantSearchItem; IdentifierType is a nullable
 * enum, with IdentifierTypeCode held separately as a string.
 */
using Melsano.Signer.Api.Attributes;

namespace Melsano.Signer.Api.Organizations.Contacts
{
	public class ContactBase
	{
		public string Name { get; set; }
		public string EmailAddress { get; set; }
		public string Identifier { get; set; }
		public IdentifierTypes? IdentifierType { get; set; }
		public string IdentifierTypeCode { get; set; }
		public string Description { get; set; }
		public string Phone { get; set; }
	}
}
