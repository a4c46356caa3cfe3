/*
 * Adds a Guid id to the shared ContactBase fields.
 */
using System;

namespace Melsano.Signer.Api.Organizations.Contacts
{
	public class ContactModel : ContactBase
	{
		public Guid Id { get; set; }
	}
}
