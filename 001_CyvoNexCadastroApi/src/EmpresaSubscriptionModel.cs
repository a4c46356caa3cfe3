/*
 * Models a subscription for a company, adding its CNPJ as a string.
 */
namespace CyvoNex.Cadastro.Api
{
    public class EmpresaSubscriptionModel : SubscriptionModel
    {
        public string Cnpj { get; set; }
    }
}
