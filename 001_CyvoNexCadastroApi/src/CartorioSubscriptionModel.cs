/*
 * Models a subscription for a notary office, adding the office details and a flag for enabling
 * access.
 */
using CyvoNex.Cadastro.Api.Cartorios;

namespace CyvoNex.Cadastro.Api
{
    public class CartorioSubscriptionModel : SubscriptionModel
    {
        public CartorioModel Cartorio { get; set; }
        public bool HabilitarAcesso { get; set; }
    }
}
