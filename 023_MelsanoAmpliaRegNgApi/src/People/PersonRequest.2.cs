using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Contact;
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api.People
{
    /// <summary>
    /// Creates or updates a person. The CPF is checked by the Cpf attribute and the birth date by
    /// the BirthDate attribute.
    /// </summary>
    public class PersonRequest
    {
        /// <summary>
        /// Will be stored as a full name, and not broken into first name and last name like the certificates are.
        /// </summary>
        [DataAnnotations.Required]
        public string Name { get; set; }

        /// <summary>
        /// CPF number used to identify a person
        /// </summary>
        [DataAnnotations.Required]
        [Cpf]
        public string Identifier { get; set; }

        /// <summary>
        /// The person's birth date.
        /// </summary>
        [BirthDate]
        public DateTime BirthDate { get; set; }

        /// <summary>
        /// Contact data is required.
        /// </summary>
        [DataAnnotations.Required]
        public ContactData Contact { get; set; }
    }
}
