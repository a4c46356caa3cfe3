/*
 * Code-ready minor: base identity fields plus birth date and gender copied from Minor; city, state
 * and ID issue date are not carried.
 */
using System;

namespace FendaVan.Servicos.Api.TravelPermits
{
    public class MinorCodeData : PersonCodeData
    {
        public DateTime BirthDate { get; set; }
        public Genders Gender { get; set; }

        public MinorCodeData() { }
        public MinorCodeData(Minor m) : base(m)
        {
            BirthDate = m.DateOfBirth;
            Gender = m.Gender;
        }
    }
}
