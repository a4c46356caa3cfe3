using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.CustomerAccounts;
using Melsano.AmpliaRegNg.Api.DocumentValidation;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Api.VideoConference;
using Melsano.DataAnnotations;
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Informacoes de um pedido
	/// </summary>
	/// <typeparam name="TOrderParams">Tipo dos parametros</typeparam>
	/// <typeparam name="THolderParams">Tipo dos parametros de titular</typeparam>
	public class OrderModel<TOrderParams, THolderParams> : OrderSummary
	{
		/// <summary>
		/// Identificador de Venda
		/// </summary>
		public string SaleNumber { get; set; }

		/// <summary>
		/// Parametros espedificos do pedido
		/// </summary>
		public TOrderParams Parameters { get; set; }
		/// <summary>
		/// Informacoes do titular
		/// </summary>
		public HolderModel<THolderParams> Holder { get; set; }

		/// <summary>
		/// Termo de Guarda para Certificados em Nuvem
		/// </summary>
		public FileModel SignedValidationAgreement { get; set; }
		/// <summary>
		/// Termo de validacao
		/// </summary>
		public FileModel Agreement { get; set; }
		/// <summary>
		/// Assinatura do termo de validacao
		/// </summary>
		public FileModel AgreementSignature { get; set; }

		/// <summary>
		/// Indica se o pedido pode ser arquivado pelo agente
		/// </summary>
		public bool CanArchive { get; set; }
		/// <summary>
		/// Indica se o agente pode desvincular a confirmacao
		/// </summary>
		public bool CanUnlinkConfirmation { get; set; }
		/// <summary>
		/// Indica se o agente pode desvincular a validacao
		/// </summary>
		public bool CanUnlinkValidation { get; set; }
		/// <summary>
		/// Indica se o agente pode iniciar uma validacao do pedido
		/// </summary>
		public bool CanStartValidation { get; set; }
		/// <summary>
		/// Indica se o agente pode emitir um certificado
		/// </summary>
		public bool CanAgentIssue { get; set; }
		/// <summary>
		/// Agente que validou o pedido
		/// </summary>
		public UserDisplayModel ValidationAgent { get; set; }
		/// <summary>
		/// Agente que confirmou o pedido
		/// </summary>
		public UserDisplayModel ConfirmationAgent { get; set; }
		/// <summary>
		/// Indica se o pedido possui a Chave 1
		/// </summary>
		public bool HasIssueKey1 { get; set; }
		/// <summary>
		/// Indica se o pedido possui a Chave 2
		/// </summary>
		public bool HasIssueKey2 { get; set; }
		/// <summary>
		/// Indica se o pedido permite a emissao do certificado pelo agente antes da aprovacao do pedido
		/// </summary>
		public bool CanIssueByAgentBeforeApproval { get; set; }
		/// <summary>
		/// Codigo IBGE do municipio onde foi realizada a validacao do pedido
		/// </summary>
		public string ValidationIbgeCode { get; set; }
		/// <summary>
		/// Dossie
		/// </summary>
		public FileModel Dossier { get; set; }
		/// <summary>
		/// Dossie complementar
		/// </summary>
		public FileModel AdditionalDossier { get; set; }
		/// <summary>
		/// Documento de revogacao do certificado
		/// </summary>
		public FileModel RevocationDocument { get; set; }
		/// <summary>
		/// Arquivo CSR
		/// </summary>
		public FileModel Csr { get; set; }
		/// <summary>
		/// Indica se o certificado foi emitido
		/// </summary>
		public bool IsIssued { get; set; }
		/// <summary>
		/// Tipo do dispositivo de armazenamento de chaves utilizado na emissão do certificado, quando em cartão ou token
		/// </summary>
		public CryptoDeviceProviders? CryptoDeviceProvider { get; set; }
		/// <summary>
		/// Fabricante do dispositivo de armazenamento de chaves utilizado na emissão do certificado, quando em cartão ou token
		/// </summary>
		public string CryptoDeviceManufacturer { get; set; }
		/// <summary>
		/// Modelo do dispositivo de armazenamento de chaves utilizado na emissão do certificado, quando em cartão ou token
		/// </summary>
		public string CryptoDeviceModel { get; set; }
		/// <summary>
		/// Número de série do dispositivo de armazenamento de chaves utilizado na emissão do certificado, quando em cartão ou token
		/// </summary>
		public string CryptoDeviceSerialNumber { get; set; }
		/// <summary>
		/// URL para download do certificado
		/// </summary>
		public string CertificateDownloadUrl { get; set; }
		/// <summary>
		/// Tipo do Certificado
		/// </summary>
		public CertificateTypeSummary Type { get; set; }
		/// <summary>
		/// Conta do cliente
		/// </summary>
		public CustomerAccountSummary CustomerAccount { get; set; }
		/// <summary>
		/// Autoridade de Registro autorizada
		/// </summary>
		public RegistrationAuthoritySummary RegistrationAuthority { get; set; }
		/// <summary>
		/// Informação de videoconferência
		/// </summary>
		public VideoConferenceModel VideoConference { get; set; }
		/// <summary>
		/// Informação de videoidentificação
		/// </summary>
		public VideoIdentificationModel VideoIdentification { get; set; }
		/// <summary>
		/// URL para visualizar a trilha de auditoria
		/// </summary>
		public string AuditTrailUrl { get; set; }
		/// <summary>
		/// Informações sobre a validação de prova de vida
		/// </summary>
		public LivenessModel Liveness { get; set; }
		/// <summary>
		/// Informações sobre a autenticação facial na videoconferência
		/// </summary>
		public FaceAuthenticationModel FaceAuthentication { get; set; }
		/// <summary>
		/// Indica se o pedido pode ser cancelado
		/// </summary>
		public bool CanCancel { get; set; }
		/// <summary>
		/// Razões pelas quais um pedido requer confirmação
		/// </summary>
		public List<ConfirmationRequirementReasons> ConfirmationRequirementReasons { get; set; }
		/// <summary>
		/// Identificador da trilha de consulta no Serasa
		/// </summary>
		public FileModel SafSearchByQueryReport { get; set; }
		/// <summary>
		/// Identificador da trilha de consulta avulsa no Serasa
		/// </summary>
		public FileModel SafSearchByOrderDataReport { get; set; }
		/// <summary>
		/// Maquina que executou o pedido
		/// </summary>
		public string MachineName { get; set; }
		/// <summary>
		/// Nome do usuário logado na máquina que executou o pedido
		/// </summary>
		public string MachineUserName { get; set; }
		/// <summary>
		/// Se o pedido possui alerta
		/// </summary>
		public bool Alert { get; set; }
		/// <summary>
		/// Validações de documentos do pedido
		/// </summary>
		public List<DocumentValidationModel> DocumentValidations  { get; set; }
		/// <summary>
		/// Indica se o pedido alguma vez já esteve com status Pendente (para exibição em emails de mudanças de status de pedidos)
		/// </summary>
		public bool WasEverPending { get; set; }
		public RegistrationAuthoritySummary OriginalRegistrationAuthority { get; set; }
		public bool CanForcePendency { get; set; }
		public bool IsConfirmationAgentAnonymized { get; set; }
	}
}
