using System;
using Melsano.Spa.Api.Subscriptions;

namespace Melsano.AmpliaReg.Api.Subscriptions
{
    /// <summary>
    /// Extends the engine subscription with the three fields SubscriptionData accepts. UF and CAId
    /// may be null.
    /// </summary>
    public class SubscriptionModel : EngineSubscriptionModel
    {
        /// <summary>
        /// Estado da sede
        /// </summary>
        public States? UF { get; set; }
        /// <summary>
        /// Identificador da Autoridade Certificadora do TelreTo selecionada
        /// </summary>
        public Guid? CAId { get; set; }
        /// <summary>
        /// Permite solicitar assinaturas remotas neste cadastro
        /// </summary>
        public bool CanRequestRemoteSig { get; set; }
    }
}
