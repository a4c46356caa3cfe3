/*
 * Input for a person: name, CPF-checked identifier and contact are required. Birth date is
 * non-nullable, so an omitted value arrives as DateTime.MinValue.
 */
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.People
{
	public class PersonRequest
	{
		[Required]
		public string Name { get; set; }

		[Required]
		[Cpf]
		public string Identifier { get; set; }

		[BirthDate]
		public DateTime BirthDate { get; set; }

		[Required]
		public ContactData Contact { get; set; }
	}
}
