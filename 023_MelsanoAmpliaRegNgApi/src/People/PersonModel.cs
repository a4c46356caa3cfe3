/*
 * Read model of a person: id, name, identifier, birth date and contact.
 */
using Melsano.AmpliaRegNg.Api.Contact;
using System;

namespace Melsano.AmpliaRegNg.Api.People
{
	public class PersonModel
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Identifier { get; set; }
		public DateTime BirthDate { get; set; }
		public ContactModel Contact { get; set; }
	}
}
