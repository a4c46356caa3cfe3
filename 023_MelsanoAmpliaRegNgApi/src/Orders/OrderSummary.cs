using System;
using System.Collections.Generic;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resumo de um pedido
	/// </summary>
	public class OrderSummary
	{
		/// <summary>
		/// Identificador do Pedido
		/// </summary>
		public Guid Id { get; set; }
		/// <summary>
		/// Identificador da Autoridade de Registro do Pedido
		/// </summary>
		public Guid RegistrationAuthorityId { get; set; }
		/// <summary>
		/// Formato do certificado
		/// </summary>
		public CertificateFormats CertificateFormat { get; set; }
		/// <summary>
		/// Número do Pedido
		/// </summary>
		public string Number { get; set; }
		/// <summary>
		/// Status do Pedido
		/// </summary>
		public OrderStatus Status { get; set; }
		/// <summary>
		/// Data de Criação
		/// </summary>
		public DateTimeOffset CreationDate { get; set; }
		/// <summary>
		/// Última Atualização
		/// </summary>
		public DateTimeOffset UpdateDate { get; set; }
		/// <summary>
		/// Máxima Data de Confirmação
		/// </summary>
		public DateTimeOffset? MaxConfirmationDate { get; set; }
		/// <summary>
		/// Descrição do tipo do certificado
		/// </summary>
		public string CertificateTypeDescription { get; set; }
		/// <summary>
		/// Tipo do Certificado
		/// </summary>
		public KeyMediaTypes KeyMediaType { get; set; }
		/// <summary>
		/// Passos de validacao completos
		/// </summary>
		public List<OrderValidationSteps> CompletedValitionSteps { get; set; }
		/// <summary>
		/// Observação do Agente
		/// </summary>
		public string Commentary { get; set; }
		/// <summary>
		/// Indica se o pedido esta vencido
		/// </summary>
		public bool IsExpired { get; set; }
		/// <summary>
		/// Indica se o pedido foi arquivado
		/// </summary>
		public bool IsArchived { get; set; }
		/// <summary>
		/// Indica se o pedido esta travado
		/// </summary>
		public bool IsLocked { get; set; }
		/// <summary>
		/// Data de Revogação
		/// </summary>
		public DateTimeOffset? RevocationDate { get; set; }
		/// <summary>
		/// Data de Emissão
		/// </summary>
		public DateTimeOffset? IssueDate { get; set; }
		/// <summary>
		/// Passos de validacao necessarios para este pedido
		/// </summary>
		public List<OrderValidationSteps> RequiredValidationSteps { get; set; }
		/// <summary>
		/// Identificador do Titular do Pedido
		/// </summary>
		public string HolderIdentifier { get; set; }
		/// <summary>
		/// Nome do Titular do Pedido
		/// </summary>
		public string HolderName { get; set; }
		/// <summary>
		/// Identificador da Organização do Titular (caso o certificado seja de um titular de uma organização)
		/// </summary>
		public string OrganizationIdentifier { get; set; }
		/// <summary>
		/// Nome da Organização do Titular (caso o certificado seja de um titular de uma organização)
		/// </summary>
		public string OrganizationName { get; set; }
		/// <summary>
		/// Período de validade
		/// </summary>
		public PeriodModel Validity { get; set; }
		/// <summary>
		/// Identificador do tipo do titular
		/// </summary>
		public Guid? HolderTypeId { get; set; }
		/// <summary>
		/// Nome do tipo do titular
		/// </summary>
		public string HolderTypeName { get; set; }
		/// <summary>
		/// Se o pedido é de emissão ou renovação
		/// </summary>
		public IssueTypes IssueType { get; set; }
		/// <summary>
		/// Se o pedido está suspeito de fraude
		/// </summary>
		public bool Suspected { get; set; }
		/// <summary>
		/// Se o pedido deve ignorar o match de SAF (mesmo titular, período e tipo certificado) para ficar suspeito
		/// </summary>
		public bool IgnoreAutomaticSafMatch { get; set; }
		/// <summary>
		/// Motivos pelos quais o pedido está aguardando recursos
		/// </summary>
		public List<WaitingResourcesReasons> WaitingResourcesReasons { get; set; }
		/// <summary>
		/// Data de início da validade do certificado
		/// </summary>
		public DateTimeOffset? CertificateValidityStartDate { get; set; }
		/// <summary>
		/// Data de fim da validade do certificado
		/// </summary>
		public DateTimeOffset? CertificateValidityEndDate { get; set; }
		public PreValidationModel PreValidation { get; set; }
		public string HolderEmailAddress { get; set; }
		public bool HolderEmailAddressVerified { get; set; }
		public IssueTypes? OriginalIssueType { get; set; }
		public bool CanChangeIssueType { get; set; }
	}
}
