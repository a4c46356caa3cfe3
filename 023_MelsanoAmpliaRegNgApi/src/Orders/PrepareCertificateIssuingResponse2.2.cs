using Melsano.AmpliaRegNg.Api.Orders.Adss;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início de um processo de emissão
	/// </summary>
	public class PrepareCertificateIssuingResponse2 : PrepareCertificateIssuingResponse
	{
		/// <summary>
		/// Nome do titular
		/// </summary>
		public string SubjectName { get; set; }
		/// <summary>
		/// Identificador do titular
		/// </summary>
		public string SubjectIdentifier { get; set; }
		/// <summary>
		/// Nome da organização
		/// </summary>
		public string OrganizationName { get; set; }
		/// <summary>
		/// Identificador da organização
		/// </summary>
		public string OrganizationIdentifier { get; set; }
		/// <summary>
		/// Nome da Autoridade
		/// </summary>
		public string AuthorityName { get; set; }
		/// <summary>
		/// Identificador da Autoridade
		/// </summary>
		public string AuthorityCnpj { get; set; }
		/// <summary>
		/// Indica se o certificado sera organizacional (certificado do CNPJ8)
		/// </summary>
		public bool IsOrganizational { get; set; }
		/// <summary>
		/// Informações sobre o registro do usuário ADSS.Cloud
		/// </summary>
		public AdssUserRegistrationModel AdssUserRegistration { get; set; }
	}
}
