using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaReg.Api.Subscriptions
{
    /// <summary>
    /// Only Name is required. UF and CAId are nullable, so a subscription may have neither. These
    /// fields mirror the extra ones on SubscriptionModel.
    /// </summary>
    public class SubscriptionData
    {
        /// <summary>
        /// Nome da assinatura
        /// </summary>
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Apelido para aparecer nas URLs
        /// </summary>
        public string Alias { get; set; }
        /// <summary>
        /// Permite solicitar assinaturas remotas neste cadastro
        /// </summary>
        public bool CanRequestRemoteSig { get; set; }
        /// <summary>
        /// Estado da sede
        /// </summary>
        public States? UF { get; set; }
        /// <summary>
        /// Identificador da Autoridade Certificadora do TelreTo selecionada
        /// </summary>
        public Guid? CAId { get; set; }
    }
}
