/*
 * Code-ready custodian: the base identity fields plus Type, leaving out the address, city, state
 * and phone of Custodian.
 */
namespace FendaVan.Servicos.Api.TravelPermits
{
    public class CustodianCodeData : PersonCodeData
    {
        public CustodianTypes Type { get; set; }

        public CustodianCodeData() { }
        public CustodianCodeData(Custodian c) : base(c)
        {
            Type = c.Type;
        }
    }
}
