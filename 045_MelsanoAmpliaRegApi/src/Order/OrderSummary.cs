using System;

namespace Melsano.AmpliaReg.Api.Order
{
    /// <summary>
    /// Flat order data and the base of OrderModel. DateOfBirth is nullable here, though it is
    /// non-nullable in CreateOrderRequest. ReviewerId is a plain Guid, so an unset reviewer is
    /// Guid.Empty rather than null, while Reviewer itself can be null. OrderType holds the type's
    /// name, and OrderTypeId carries the link. DateCreated always has a value, but
    /// DateRemoteSigRequested may be null.
    /// </summary>
    public class OrderSummary
    {
        /// <summary>
        /// Identificador único da Ordem
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Nome do cliente
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// CPF do cliente
        /// </summary>
        public string Cpf { get; set; }
        /// <summary>
        /// Endereço de e-mail
        /// </summary>
        public string EmailAddress { get; set; }
        /// <summary>
        /// Telefone fixo ou celular
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// Data de nascimento
        /// </summary>
        public DateTime? DateOfBirth { get; set; }
        /// <summary>
        /// Número da Cédula de Identidade - RG
        /// </summary>
        public string IDNumber { get; set; }
        /// <summary>
        /// Órgão emissor da cédula de identidade
        /// </summary>
        public string IDIssuer { get; set; }
        /// <summary>
        /// UF do órgão emissor da cédula de identidade
        /// </summary>
        public string IDIssuerState { get; set; }
        /// <summary>
        /// A identificação da ordem no Backoffice Ampilia após solicitar o certificado
        /// Na emissão remota esse campo não contém valor e são preenchidos no webapp da subscription
        /// </summary>
        public Guid? AmpliaId { get; set; }
        /// <summary>
        /// Identificador da assinatura que esta ordem está associada
        /// </summary>
        public Guid? SubscriptionId { get; set; }
        /// <summary>
        /// Identificador do autor da ordem
        /// </summary>
        public Guid? CreatorId { get; set; }
        /// <summary>
        /// Data de criação
        /// </summary>
        public DateTimeOffset DateCreated { get; set; }
        /// <summary>
        /// Status da ordem de registro
        /// </summary>
        public OrderStatus Status { get; set; }
        /// <summary>
        /// Identificador do tipo de registro
        /// </summary>
        public Guid OrderTypeId { get; set; }
        /// <summary>
        /// Nome do tipo de registro
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// Habilita o preenchimento na emissão remota. Padrão: desabilitado
        /// </summary>
        public bool AllowOthers { get; set; }
        /// <summary>
        /// Nome do revisor da emissão (requer Processo de emissão remota ativo)
        /// </summary>
        public string Reviewer { get; set; }
        /// <summary>
        /// Identificador do revisor da emissão (requer Processo de emissão remota ativo)
        /// </summary>
        public Guid ReviewerId { get; set; }
        /// <summary>
        /// Data da solicitação da emissão remota (requer Processo de emissão remota ativo)
        /// </summary>
        public DateTimeOffset? DateRemoteSigRequested { get; set; }
        /// <summary>
        /// E-mail do Cliente que receberá o link da emissão remota (requer Processo de emissão remota ativo)
        /// </summary>
        public string RemoteSigRequestEmail { get; set; }
    }
}
