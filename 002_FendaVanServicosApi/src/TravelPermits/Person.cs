/*
 * Shared identity fields for permit people: name, ID number, ID issuer and ID issue date.
 */
using System;

namespace FendaVan.Servicos.Api.TravelPermits
{
    public class Person
    {
        public string Name { get; set; }

        public string IDNumber { get; set; }

        public string IDIssuer { get; set; }

        public DateTime IDIssueDate { get; set; }
    }
}
