/*
 * Identity subset placed in travel permit codes: name, ID number and ID issuer copied from a
 * Person, leaving out the issue date.
 */
namespace FendaVan.Servicos.Api.TravelPermits
{
    public class PersonCodeData
    {
        public string Name { get; set; }
        public string IDNumber { get; set; }
        public string IDIssuer { get; set; }

        public PersonCodeData() { }
        public PersonCodeData(Person p)
        {
            Name = p.Name;
            IDNumber = p.IDNumber;
            IDIssuer = p.IDIssuer;
        }
    }
}
