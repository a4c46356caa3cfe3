/*
 * Editable price table fields: a name and the web signature price.
 */
namespace FendaVan.Servicos.Api.PriceTable
{
    public class PriceTableData
    {
        public string Name { get; set; }
        public decimal WebSignaturePrice { get; set; }
    }
}
