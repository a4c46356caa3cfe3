using System;

namespace Melsano.AmpliaReg.Api.Order
{
    /// <summary>
    /// DateOfBirth is a non-nullable DateTime, so an omitted value deserializes as
    /// DateTime.MinValue, while OrderSummary keeps it nullable. IdNumber, IdIssuer and
    /// IdIssuerState differ in case from the ID-prefixed names on OrderSummary.
    /// </summary>
    public class CreateOrderRequest
    {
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
        public DateTime DateOfBirth { get; set; }
        /// <summary>
        /// Identificador do tipo de registro
        /// Obtido a partir de OrderType ou OrderType/Summary
        /// </summary>
        public Guid OrderTypeId { get; set; }
        
        /// <summary>
        /// Número da Cédula de Identidade - RG
        /// </summary>
        public string IdNumber { get; set; }
        /// <summary>
        /// Órgão emissor da cédula de identidade
        /// </summary>
        public string IdIssuer { get; set; }
        /// <summary>
        /// UF do órgão emissor da cédula de identidade
        /// </summary>
        public string IdIssuerState { get; set; }
    }
}
