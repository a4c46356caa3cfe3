using Melsano.AmpliaRegNg.Api.Contact;
using System;

namespace Melsano.AmpliaRegNg.Api.People
{
    public class PersonModel
    {
        /// <summary>
        /// Person identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Will be saved as a full name, and not broken into first name and last name like the certificates are.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The person's CPF number.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The person's birth date.
        /// </summary>
        public DateTime BirthDate { get; set; }

        /// <summary>
        /// Contact information for the person.
        /// </summary>
        public ContactModel Contact { get; set; }
    }
}
