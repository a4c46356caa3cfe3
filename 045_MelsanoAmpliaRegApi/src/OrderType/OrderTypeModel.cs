using Melsano.AmpliaReg.Api.Order;
using Melsano.AmpliaReg.Api.Subscriptions;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.OrderType
{
    /// <summary>
    /// Detalhes de um tipo de registro
    /// </summary>
    public class OrderTypeModel : OrderTypeSummary
    {
        /// <summary>
        /// Habilita o preenchimento na emissão remota. Padrão: desabilitado
        /// </summary>
        public bool AllowOthers { get; set; }
        /// <summary>
        /// Detalhes da assinatura que detém o controle do tipo de registro
        /// </summary>
        public SubscriptionModel Subscription { get; set; }
        /// <summary>
        /// Lista das emissões relacionadas a esse tipo de registro
        /// </summary>
        public List<OrderModel> Orders { get; set; }
        /// <summary>
        /// Tipo de Documentações solicitadas no registro deste cliente
        /// </summary>
        public List<DocumentationModel> Documentations { get; set; }
        /// <summary>
        /// Identificador da configuração de template para este tipo de emissão remota
        /// </summary>
        public Guid? TemplateId { get; set; }
    }
}
