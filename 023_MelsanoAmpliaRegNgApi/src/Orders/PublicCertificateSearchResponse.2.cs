using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado da consulta de certificados válidos
	/// </summary>
	public class PublicCertificateSearchResponse
	{
		/// <summary>
		/// Certificados
		/// </summary>
		public List<CertificateSearchItem> Certificates { get; set; }
	}

	/// <summary>
	/// Item do resultado da consulta de certificados
	/// </summary>
	public class CertificateSearchItem
	{
		/// <summary>
		/// Nome do titular do certificado
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Identificador do titular do certificado
		/// </summary>
		public string Identifier { get; set; }
		/// <summary>
		/// Número do pedido do certificado
		/// </summary>
		public string OrderNumber { get; set; }
		/// <summary>
		/// Link para download do certificado
		/// </summary>
		public string CertificateDownloadLink { get; set; }
		/// <summary>
		/// Nome da organização do titular do certificado
		/// </summary>
		public string OrganizationName { get; set; }
		/// <summary>
		/// Identificador da organização do titular do certificado
		/// </summary>
		public string OrganizationIdentifier { get; set; }
		/// <summary>
		/// Data de início da validade do certificado
		/// </summary>
		public System.DateTimeOffset ValidityStartDate { get; set; }
		/// <summary>
		/// Data de fim da validade do certificado
		/// </summary>
		public System.DateTimeOffset ValidityEndDate { get; set; }
		/// <summary>
		/// Data de revogação do certificado
		/// </summary>
		public System.DateTimeOffset? RevocationDate { get; set; }
		/// <summary>
		///  Status do pedido
		/// </summary>
		public OrderStatus OrderStatus { get; set; }
		/// <summary>
		/// Se o certificado está vencido
		/// </summary>
		public bool IsExpired { get; set; }
		/// <summary>
		/// Tipo de documento de identificação do proprietario do certificado no Paraguay
		/// </summary>
		public ParaguayDocumentTypes? ParaguayIdentificationType { get; set; }
		/// <summary>
		/// Nome do tipo do certificado
		/// </summary>
		public string CertificateTypeName { get; set; }

		/// <summary>
		/// Indica se o certificado está operativo (com a validade vigente).
		/// </summary>
		public bool IsOperative { get; set; }
	}
}
