/*
 * Holds fixed values for the CaldaVio HTTP API: relative routes, the key size, cloud token
 * markers, the success response code, user-facing error texts, certificate detail labels and a
 * certificate state value. In the shown code, CaldaVioClient joins Routes to its configured
 * endpoint and compares each checked response Code with ResponseCodes.Success.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public static class ApiConstants
	{
		/// <summary>
		/// Key size used by the mobile application.
		/// </summary>
		public const int KeySize = 2048;

		public static class Routes
		{
			/// <summary>
			/// Routes have no leading slash and are resolved against EndpointUri with new Uri(base,
			/// relative). A base path of "/api/" gives "/api/v1/emissao/getTermo", while "/api"
			/// without the trailing slash gives "/v1/emissao/getTermo".
			/// </summary>
			public const string GetCertificateDetails = "v1/emissao/getCertificateDetails";
			public const string SetKeyPair = "v1/emissao/setKeyPair";
			public const string GetTermo = "v1/emissao/getTermo";
			public const string GetCertificate = "v1/emissao/getCertificate";
			public const string SetCertificateStatus = "v1/emissao/setCertificateStatus";
		}

		/// <summary>
		/// Indicates whether a token is a cloud token.
		/// </summary>
		public const string CloudTokenIndicator = "PSC";

		/// <summary>
		/// Format for cloud token serial numbers.
		/// </summary>
		public const string CloudTokenSerialFormat = "PSC-{0}";

		/// <summary>
		/// Encoding used for the "dadosExibicao" field.
		/// </summary>
		public static readonly System.Text.Encoding DadosExibicaoEncoding = System.Text.Encoding.UTF8;

		public static class ResponseCodes
		{
			/// <summary>
			/// Any other Code makes CaldaVioClient throw when checking is on, including 0 from a
			/// reply that has no code field.
			/// </summary>
			public const int Success = 1;
		}

		public static class ErrorMessages
		{
			public const string BadOrderNumberOrSecrets = "Número de pedido ou senha de gerenciamento inválidas.";
			public const string CertificateAlreadyIssued = "O certificado já se encontra emitido";
			public const string WrongIssuePassword = "Senha de emissao inválida.";
			public const string UnacceptableOrder = "Este token nao foi autorizado para esta emissao.\nPor favor, entre em contato com a AR responsável pela emissao do seu certificado.";
		}

		public static class CertificateInfoKeys
		{
			public const string CertificateType = "Tipo de certificado";
			public const string Validity = "Validade";
			public const string SubjectName = "Nome do titular";
			public const string CompanyName = "Nome da empresa";
			public const string Cpf = "CPF";
			public const string BirthDate = "Data de nascimento";
			public const string EmailAddress = "Endereço de e-mail";
			public const string Cnpj = "CNPJ";
			public const string SubjectCpf = "CPF do titular";
			public const string Nis = "NIS (identificação social)";
			public const string IdNumber = "Número do RG";
		}

		public static class CertificateStates
		{
			/// <summary>
			/// Certificate states are strings, unlike the integer ResponseCodes.
			/// </summary>
			public const string OK = "1";
		}
	}
}
