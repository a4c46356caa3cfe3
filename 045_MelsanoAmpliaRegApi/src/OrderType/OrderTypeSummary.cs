using System;

namespace Melsano.AmpliaReg.Api.OrderType
{
    /// <summary>
    /// Informações sumarizadas de um tipo de registro
    /// </summary>
    public class OrderTypeSummary
    {
        /// <summary>
        /// Identificador único do Tipo de Registro
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Nome do Tipo de Registro
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Identificador da assinatura que detém o controle do tipo de registro
        /// </summary>
        public Guid? SubscriptionId { get; set; }
    }
}
