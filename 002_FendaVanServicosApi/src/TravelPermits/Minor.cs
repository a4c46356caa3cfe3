/*
 * Person with birth date, a Genders value, and plain-text city and state of the minor.
 */
using System;

namespace FendaVan.Servicos.Api.TravelPermits
{
    public class Minor : Person
    {
        public DateTime DateOfBirth { get; set; }

        public Genders Gender { get; set; }

        public string City { get; set; }

        public string State { get; set; }
    }
}
