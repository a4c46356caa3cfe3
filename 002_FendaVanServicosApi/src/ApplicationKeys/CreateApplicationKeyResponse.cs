/*
 * Returns the new key's string value together with its descriptive model.
 */
namespace FendaVan.Servicos.Api.ApplicationKeys
{
    public class CreateApplicationKeyResponse
    {
        public string Key { get; set; }
        public ApplicationKeyModel Info { get; set; }
    }
}
