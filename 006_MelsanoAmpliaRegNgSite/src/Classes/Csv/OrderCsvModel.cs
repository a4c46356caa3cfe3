using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;
using Melsano.Amplia.Api;
using CsvHelper.Configuration.Attributes;
using CsvHelper.TypeConversion;
using Melsano.AmpliaRegNg.Api;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes.Csv
{
    /// <summary>
    /// Modelo de exportação CSV para pedidos de certificado.
    /// </summary>
    public class OrderCsvModel
    {
        /// <summary>
        /// Id do pedido.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Número do pedido.
        /// </summary>
        public string? Number { get; set; }

        /// <summary>
        /// Formato de saída do certificado.
        /// </summary>
        public CertificateFormats CertificateFormat { get; set; }

        /// <summary>
        /// Id do tipo de titular.
        /// </summary>
        public Guid? HolderTypeId { get; set; }

        /// <summary>
        /// Nome do tipo de titular.
        /// </summary>
        public string? HolderTypeName { get; set; }

        /// <summary>
        /// Id da autoridade certificadora.
        /// </summary>
        public Guid CertificationAuthorityId { get; set; }

        /// <summary>
        /// Nome da autoridade certificadora.
        /// </summary>
        public string? CertificationAuthorityName { get; set; }

        /// <summary>
        /// Id da autoridade de registro.
        /// </summary>
        public Guid RegistrationAuthorityId { get; set; }

        /// <summary>
        /// Nome da autoridade de registro.
        /// </summary>
        public string? RegistrationAuthorityName { get; set; }

        /// <summary>
        /// Id do tipo de certificado.
        /// </summary>
        public Guid CertificateTypeId { get; set; }

        /// <summary>
        /// Nome do tipo de certificado.
        /// </summary>
        public string? CertificateTypeName { get; set; }

        /// <summary>
        /// Tipo de mídia de chave criptográfica.
        /// </summary>
        public KeyMediaTypes KeyMediaType { get; set; }

        /// <summary>
        /// Tipo de emissão do certificado.
        /// </summary>
        public IssueTypes IssueType { get; set; }

        /// <summary>
        /// Status do pedido.
        /// </summary>
        public OrderStatus Status { get; set; }

        /// <summary>
        /// Data de revogação do certificado.
        /// </summary>
        public DateTimeOffset? RevocationDate { get; set; }

        /// <summary>
        /// Prazo de confirmação do pedido.
        /// </summary>
        public DateTimeOffset? MaxConfirmationDate { get; set; }

        /// <summary>
        /// CPF do titular do certificado.
        /// </summary>
        public string? HolderIdentifier { get; set; }

        /// <summary>
        /// Nome do titular.
        /// </summary>
        public string? HolderName { get; set; }

        /// <summary>
        /// CNPJ do titular.
        /// </summary>
        public string? HolderOrganizationIdentifier { get; set; }

        /// <summary>
        /// Nome da organização titular.
        /// </summary>
        public string? HolderOrganizationName { get; set; }

        /// <summary>
        /// E-mail do titular.
        /// </summary>
        public string? HolderEmailAddress { get; set; }

        /// <summary>
        /// Telefone do titular.
        /// </summary>
        public string? HolderPhone { get; set; }

        /// <summary>
        /// E-mail alternativo do titular.
        /// </summary>
        public string? HolderAlternativeEmailAddress { get; set; }

        /// <summary>
        /// Telefone alternativo do titular.
        /// </summary>
        public string? HolderAlternativePhone { get; set; }

        /// <summary>
        /// Data de nascimento do titular.
        /// </summary>
        [TypeConverter(typeof(DateTimeConverter))]
        public DateTime? HolderBirthDate { get; set; }

        /// <summary>
        /// Fabricante do dispositivo criptográfico.
        /// </summary>
        public string? CryptoDeviceManufacturer { get; set; }

        /// <summary>
        /// Modelo do dispositivo criptográfico.
        /// </summary>
        public string? CryptoDeviceModel { get; set; }

        /// <summary>
        /// Provedor de software do dispositivo criptográfico.
        /// </summary>
        public CryptoDeviceProviders? CryptoDeviceProvider { get; set; }

        /// <summary>
        /// Número de série do dispositivo criptográfico.
        /// </summary>
        public string? CryptoDeviceSerialNumber { get; set; }

        /// <summary>
        /// Início da validade do certificado.
        /// </summary>
        public DateTimeOffset? CertificateValidityStartDate { get; set; }

        /// <summary>
        /// Fim da validade do certificado.
        /// </summary>
        public DateTimeOffset? CertificateValidityEndDate { get; set; }

        /// <summary>
        /// Número da venda.
        /// </summary>
        public string? SaleNumber { get; set; }

        /// <summary>
        /// Quantidade de anos de validade.
        /// </summary>
        public int ValidityYears { get; set; }

        /// <summary>
        /// Quantidade de meses de validade.
        /// </summary>
        public int ValidityMonths { get; set; }

        /// <summary>
        /// Quantidade de dias de validade.
        /// </summary>
        public int ValidityDays { get; set; }

        /// <summary>
        /// Comentários sobre o pedido.
        /// </summary>
        public string? Commentary { get; set; }

        /// <summary>
        /// Id do agente que efetuou a validação do pedido.
        /// </summary>
        public Guid? ValidationAgentId { get; set; }

        /// <summary>
        /// Nome do agente que efetuou a validação do pedido.
        /// </summary>
        public string? ValidationAgentName { get; set; }

        /// <summary>
        /// Identificador do agente que efetuou a validação do pedido.
        /// </summary>
        public string? ValidationAgentIdentifier { get; set; }

        /// <summary>
        /// Id do agente que efetuou a confirmação do pedido.
        /// </summary>
        public Guid? ConfirmationAgentId { get; set; }

        /// <summary>
        /// Nome do agente que efetuou a confirmação do pedido.
        /// </summary>
        public string? ConfirmationAgentName { get; set; }

        /// <summary>
        /// Identificador do agente que efetuou a confirmação do pedido.
        /// </summary>
        public string? ConfirmationAgentIdentifier { get; set; }

        /// <summary>
        /// Data da solicitação.
        /// </summary>
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Data da atualização.
        /// </summary>
        public DateTimeOffset UpdateDate { get; set; }

        /// <summary>
        /// Indica se o pedido está arquivado.
        /// </summary>
        public bool IsArchived { get; set; }

        /// <summary>
        /// Conta do cliente que efetuou o pedido.
        /// </summary>
        public string? CustomerAccount { get; set; }
    }
}
