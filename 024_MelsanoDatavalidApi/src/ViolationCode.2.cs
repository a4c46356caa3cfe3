using System.ComponentModel;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Códigos de violação de regras de negócio que poderão retornar no campo violationCode do response
	/// </summary>
	public enum ViolationCode
	{
		/// <summary>
		/// CPF inválido
		/// </summary>
		[EnumMember(Value = "DV010")]
		[Description("CPF inválido")]
		DV010 = 1,

		/// <summary>
		/// Nacionalidade inválida
		/// </summary>
		[EnumMember(Value = "DV011")]
		[Description("Nacionalidade inválida")]
		DV011,

		/// <summary>
		/// Tipo do documento inválido
		/// </summary>
		[EnumMember(Value = "DV012")]
		[Description("Tipo do documento inválido")]
		DV012,

		/// <summary>
		/// Sexo inválido
		/// </summary>
		[EnumMember(Value = "DV013")]
		[Description("Sexo inválido")]
		DV013,

		/// <summary>
		/// Situação do CPF inválido
		/// </summary>
		[EnumMember(Value = "DV014")]
		[Description("Situação do CPF inválido")]
		DV014,

		/// <summary>
		/// Código da situação da CNH inválido
		/// </summary>
		[EnumMember(Value = "DV016")]
		[Description("Código da situação da CNH inválido")]
		DV016,

		/// <summary>
		/// Descrição da situação da CNH inválida
		/// </summary>
		[EnumMember(Value = "DV017")]
		[Description("Descrição da situação da CNH inválida")]
		DV017,

		/// <summary>
		/// UF inválida
		/// </summary>
		[EnumMember(Value = "DV018")]
		[Description("UF inválida")]
		DV018,

		/// <summary>
		/// CNPJ inválido
		/// </summary>
		[EnumMember(Value = "DV020")]
		[Description("CNPJ inválido")]
		DV020,

		/// <summary>
		/// Código da situação cadastral inválido
		/// </summary>
		[EnumMember(Value = "DV021")]
		[Description("Código da situação cadastral inválido")]
		DV021,

		/// <summary>
		/// Porte inválido
		/// </summary>
		[EnumMember(Value = "DV022")]
		[Description("Porte inválido")]
		DV022,

		/// <summary>
		/// Only DV010 has an explicit value, so each later member takes its number from its
		/// position in this list, not from its code. DV024 is 12, and DV001 is 23 because it is
		/// declared after DV045. Adding or moving a member changes the number of every member after
		/// it. This type has no converter attribute, unlike the V5 enums. The EnumMember text is
		/// therefore used only where the serializer applies a StringEnumConverter; otherwise
		/// Newtonsoft writes the number. DV107, DV110, DV111 and DV112 share the same Description,
		/// so compare the member itself, not the text.
		/// </summary>
		[EnumMember(Value = "DV024")]
		DV024,

		/// <summary>
		/// Posição da impressão digital inválida
		/// </summary>
		[EnumMember(Value = "DV030")]
		[Description("Posição da impressão digital inválida")]
		DV030,

		/// <summary>
		/// Formato da imagem da impressão digital inválido
		/// </summary>
		[EnumMember(Value = "DV031")]
		[Description("Formato da imagem da impressão digital inválido")]
		DV031,

		/// <summary>
		/// Erro ao recuperar imagem da impressão digital codificada em base64
		/// </summary>
		[EnumMember(Value = "DV032")]
		[Description("Erro ao recuperar imagem da impressão digital codificada em base64")]
		DV032,

		/// <summary>
		/// Imagem da impressão digital corrompida ou fora do formato esperado
		/// </summary>
		[EnumMember(Value = "DV033")]
		[Description("Imagem da impressão digital corrompida ou fora do formato esperado")]
		DV033,

		/// <summary>
		/// Qualidade baixa da imagem da impressão digital
		/// </summary>
		[EnumMember(Value = "DV034")]
		[Description("Qualidade baixa da imagem da impressão digital")]
		DV034,

		/// <summary>
		/// Não foi possível reconhecer a face na imagem
		/// </summary>
		[EnumMember(Value = "DV041")]
		[Description("Não foi possível reconhecer a face na imagem")]
		DV041,

		/// <summary>
		/// Tamanho da imagem da face inválido
		/// </summary>
		[EnumMember(Value = "DV042")]
		[Description("Tamanho da imagem da face inválido")]
		DV042,

		/// <summary>
		/// Imagem da face corrompida ou fora do formato esperado
		/// </summary>
		[EnumMember(Value = "DV043")]
		[Description("Imagem da face corrompida ou fora do formato esperado")]
		DV043,

		/// <summary>
		/// Erro ao recuperar imagem da face codificada em base64
		/// </summary>
		[EnumMember(Value = "DV044")]
		[Description("Erro ao recuperar imagem da face codificada em base64")]
		DV044,

		/// <summary>
		/// Qualidade baixa da imagem da face
		/// </summary>
		[EnumMember(Value = "DV045")]
		[Description("Qualidade baixa da imagem da face")]
		DV045,

		/// <summary>
		/// LGPD: Dados de menor de idade
		/// </summary>
		[EnumMember(Value = "DV001")]
		[Description("LGPD: Dados de menor de idade")]
		DV001,

		/// <summary>
		/// Dados encontrados na base não atendem aos requisitos mínimos para validação
		/// </summary>
		[EnumMember(Value = "DV002")]
		[Description("Dados encontrados na base não atendem aos requisitos mínimos para validação")]
		DV002,

		/// <summary>
		/// Tamanho da imagem da impressão digital inválido
		/// </summary>
		[EnumMember(Value = "DV035")]
		[Description("Tamanho da imagem da impressão digital inválido")]
		DV035,

		/// <summary>
		/// Posição da impressão digital duplicada
		/// </summary>
		[EnumMember(Value = "DV036")]
		[Description("Posição da impressão digital duplicada")]
		DV036,

		/// <summary>
		/// Impressão digital não encontrada nas bases
		/// </summary>
		[EnumMember(Value = "DV039")]
		[Description("Impressão digital não encontrada nas bases")]
		DV039,

		/// <summary>
		/// Imagem da face não encontrada nas bases
		/// </summary>
		[EnumMember(Value = "DV040")]
		[Description("Imagem da face não encontrada nas bases")]
		DV040,

		/// <summary>
		/// Foi reconhecido mais de uma face na imagem
		/// </summary>
		[EnumMember(Value = "DV046")]
		[Description("Foi reconhecido mais de uma face na imagem")]
		DV046,

		/// <summary>
		/// Formato da imagem da face inválido
		/// </summary>
		[EnumMember(Value = "DV047")]
		[Description("Formato da imagem da face inválido")]
		DV047,

		/// <summary>
		/// Erro ao recuperar imagem da face de referência codificada em base64
		/// </summary>
		[EnumMember(Value = "DV048")]
		[Description("Erro ao recuperar imagem da face de referência codificada em base64")]
		DV048,

		/// <summary>
		/// Imagem da face de referência corrompida ou fora do formato esperado
		/// </summary>
		[EnumMember(Value = "DV049")]
		[Description("Imagem da face de referência corrompida ou fora do formato esperado")]
		DV049,

		/// <summary>
		/// Tamanho da imagem da face de referência inválido
		/// </summary>
		[EnumMember(Value = "DV050")]
		[Description("Tamanho da imagem da face de referência inválido")]
		DV050,

		/// <summary>
		/// Não foi possível reconhecer a face na imagem de face de referência
		/// </summary>
		[EnumMember(Value = "DV051")]
		[Description("Não foi possível reconhecer a face na imagem de face de referência")]
		DV051,

		/// <summary>
		/// Qualidade baixa da imagem da face de referência
		/// </summary>
		[EnumMember(Value = "DV052")]
		[Description("Qualidade baixa da imagem da face de referência")]
		DV052,

		/// <summary>
		/// Foi reconhecida mais de uma face na imagem da face de referência
		/// </summary>
		[EnumMember(Value = "DV053")]
		[Description("Foi reconhecida mais de uma face na imagem da face de referência")]
		DV053,

		/// <summary>
		/// Baixa qualidade da imagem da face para checagem de vivacidade (liveness)
		/// </summary>
		[EnumMember(Value = "DV061")]
		[Description("Baixa qualidade da imagem da face para checagem de vivacidade (liveness)")]
		DV061,

		/// <summary>
		/// Imagem da face não foi reconhecida como real na checagem de vivacidade (liveness)
		/// </summary>
		[EnumMember(Value = "DV062")]
		[Description("Imagem da face não foi reconhecida como real na checagem de vivacidade (liveness)")]
		DV062,

		/// <summary>
		/// Documento obrigatório
		/// </summary>
		[EnumMember(Value = "DV079")]
		[Description("Documento obrigatório")]
		DV079,

		/// <summary>
		/// Formato do documento inválido
		/// </summary>
		[EnumMember(Value = "DV080")]
		[Description("Formato do documento inválido")]
		DV080,

		/// <summary>
		/// Erro ao recuperar documento codificado em base64
		/// </summary>
		[EnumMember(Value = "DV081")]
		[Description("Erro ao recuperar documento codificado em base64")]
		DV081,

		/// <summary>
		/// Arquivo do documento corrompido ou fora do formato esperado
		/// </summary>
		[EnumMember(Value = "DV082")]
		[Description("Arquivo do documento corrompido ou fora do formato esperado")]
		DV082,

		/// <summary>
		/// Tamanho do documento inválido
		/// </summary>
		[EnumMember(Value = "DV083")]
		[Description("Tamanho do documento inválido")]
		DV083,

		/// <summary>
		/// O documento informado não foi reconhecido como válido
		/// </summary>
		[EnumMember(Value = "DV084")]
		[Description("O documento informado não foi reconhecido como válido")]
		DV084,

		/// <summary>
		/// Foi reconhecido mais de um documento
		/// </summary>
		[EnumMember(Value = "DV085")]
		[Description("Foi reconhecido mais de um documento")]
		DV085,

		/// <summary>
		/// Não foi possível recuperar o CPF no documento
		/// </summary>
		[EnumMember(Value = "DV086")]
		[Description("Não foi possível recuperar o CPF no documento")]
		DV086,

		/// <summary>
		/// Não foi possível recuperar a foto da face no documento
		/// </summary>
		[EnumMember(Value = "DV087")]
		[Description("Não foi possível recuperar a foto da face no documento")]
		DV087,

		/// <summary>
		/// O CPF informado não pertence ao CPF do documento
		/// </summary>
		[EnumMember(Value = "DV088")]
		[Description("O CPF informado não pertence ao CPF do documento")]
		DV088,

		/// <summary>
		/// Quantidade de campos válidos recuperados do documento não é suficiente para validação
		/// </summary>
		[EnumMember(Value = "DV089")]
		[Description("Quantidade de campos válidos recuperados do documento não é suficiente para validação")]
		DV089,

		/// <summary>
		/// QR Code não encontrado nas bases
		/// </summary>
		[EnumMember(Value = "DV100")]
		[Description("QR Code não encontrado nas bases")]
		DV100,

		/// <summary>
		/// Erro ao recuperar imagem do QR Code codificada em base64
		/// </summary>
		[EnumMember(Value = "DV101")]
		[Description("Erro ao recuperar imagem do QR Code codificada em base64")]
		DV101,

		/// <summary>
		/// Imagem do QR Code corrompida ou fora do formato esperado
		/// </summary>
		[EnumMember(Value = "DV102")]
		[Description("Imagem do QR Code corrompida ou fora do formato esperado")]
		DV102,

		/// <summary>
		/// Tamanho da imagem do QR Code inválido
		/// </summary>
		[EnumMember(Value = "DV103")]
		[Description("Tamanho da imagem do QR Code inválido")]
		DV103,

		/// <summary>
		/// Não foi possível reconhecer o QR Code na imagem
		/// </summary>
		[EnumMember(Value = "DV104")]
		[Description("Não foi possível reconhecer o QR Code na imagem")]
		DV104,

		/// <summary>
		/// Foi reconhecido mais de um QR Code na imagem
		/// </summary>
		[EnumMember(Value = "DV105")]
		[Description("Foi reconhecido mais de um QR Code na imagem")]
		DV105,

		/// <summary>
		/// O QR Code informado não foi reconhecido como válido
		/// </summary>
		[EnumMember(Value = "DV106")]
		[Description("O QR Code informado não foi reconhecido como válido")]
		DV106,

		/// <summary>
		/// QR Code não pertence a uma CNH
		/// </summary>
		[EnumMember(Value = "DV107")]
		[Description("QR Code não pertence a uma CNH")]
		DV107,

		/// <summary>
		/// Imagem do QR Code não é de uma CNH
		/// </summary>
		[EnumMember(Value = "DV108")]
		[Description("Imagem do QR Code não é de uma CNH")]
		DV108,

		/// <summary>
		/// O CPF informado não pertence ao CPF do QR Code
		/// </summary>
		[EnumMember(Value = "DV109")]
		[Description("O CPF informado não pertence ao CPF do QR Code")]
		DV109,

		/// <summary>
		/// QR Code não pertence a uma CNH
		/// </summary>
		[EnumMember(Value = "DV110")]
		[Description("QR Code não pertence a uma CNH")]
		DV110,

		/// <summary>
		/// QR Code não pertence a uma CNH
		/// </summary>
		[EnumMember(Value = "DV111")]
		[Description("QR Code não pertence a uma CNH")]
		DV111,

		/// <summary>
		/// QR Code não pertence a uma CNH
		/// </summary>
		[EnumMember(Value = "DV112")]
		[Description("QR Code não pertence a uma CNH")]
		DV112,

		/// <summary>
		/// Serviço de integração facial indisponível
		/// </summary>
		[EnumMember(Value = "DV150")]
		[Description("Serviço de integração facial indisponível")]
		DV150,

		/// <summary>
		/// Serviço de integração digital indisponível
		/// </summary>
		[EnumMember(Value = "DV151")]
		[Description("Serviço de integração digital indisponível")]
		DV151,

		/// <summary>
		/// Serviço de integração QR Code indisponível
		/// </summary>
		[EnumMember(Value = "DV152")]
		[Description("Serviço de integração QR Code indisponível")]
		DV152,

		/// <summary>
		/// PIN não encontrado
		/// </summary>
		[EnumMember(Value = "DV170")]
		[Description("PIN não encontrado")]
		DV170,

		/// <summary>
		/// Validação biométrica ainda não realizada pelo usuário
		/// </summary>
		[EnumMember(Value = "DV171")]
		[Description("Validação biométrica ainda não realizada pelo usuário")]
		DV171,

		/// <summary>
		/// PIN expirado
		/// </summary>
		[EnumMember(Value = "DV172")]
		[Description("PIN expirado")]
		DV172,

		/// <summary>
		/// Quantidade de tentativas excedida
		/// </summary>
		[EnumMember(Value = "DV173")]
		[Description("Quantidade de tentativas excedida")]
		DV173,

		/// <summary>
		/// Falha na extração de impressão digital
		/// </summary>
		[EnumMember(Value = "DV190")]
		[Description("Falha na extração de impressão digital")]
		DV190,

		/// <summary>
		/// Nenhuma impressão digital validada
		/// </summary>
		[EnumMember(Value = "DV191")]
		[Description("Nenhuma impressão digital validada")]
		DV191,

		/// <summary>
		/// Detalhe da forma de obtenção não preenchido
		/// </summary>
		[EnumMember(Value = "DV200")]
		[Description("Detalhe da forma de obtenção não preenchido")]
		DV200,

		/// <summary>
		/// Lista de metadados vazia para a hipótese de consentimento
		/// </summary>
		[EnumMember(Value = "DV201")]
		[Description("Lista de metadados vazia para a hipótese de consentimento")]
		DV201,

		/// <summary>
		/// Informações de compartilhamento ausentes
		/// </summary>
		[EnumMember(Value = "DV202")]
		[Description("Informações de compartilhamento ausentes")]
		DV202,

		/// <summary>
		/// Lista de metadados indevida para a hipótese legal
		/// </summary>
		[EnumMember(Value = "DV203")]
		[Description("Lista de metadados indevida para a hipótese legal")]
		DV203,

		/// <summary>
		/// Informações de compartilhamento indevidas
		/// </summary>
		[EnumMember(Value = "DV204")]
		[Description("Informações de compartilhamento indevidas")]
		DV204,

		/// <summary>
		/// CPF não informado na lista de consentimento
		/// </summary>
		[EnumMember(Value = "DV205")]
		[Description("CPF não informado na lista de consentimento")]
		DV205,

		/// <summary>
		/// Metadado inválido para o serviço
		/// </summary>
		[EnumMember(Value = "DV206")]
		[Description("Metadado inválido para o serviço")]
		DV206,

		/// <summary>
		/// Template não encontrado
		/// </summary>
		[EnumMember(Value = "DV207")]
		[Description("Template não encontrado")]
		DV207,

		/// <summary>
		/// Template incompatível com o serviço acionado
		/// </summary>
		[EnumMember(Value = "DV208")]
		[Description("Template incompatível com o serviço acionado")]
		DV208,

		/// <summary>
		/// Inconsistência nas informações de consentimento
		/// </summary>
		[EnumMember(Value = "DV209")]
		[Description("Inconsistência nas informações de consentimento")]
		DV209,

		/// <summary>
		/// Hipótese legal comum ausente
		/// </summary>
		[EnumMember(Value = "DV210")]
		[Description("Hipótese legal comum ausente")]
		DV210,

		/// <summary>
		/// Hipótese legal para dados sensíveis ausente
		/// </summary>
		[EnumMember(Value = "DV211")]
		[Description("Hipótese legal para dados sensíveis ausente")]
		DV211,

		/// <summary>
		/// Dado não autorizado no consentimento
		/// </summary>
		[EnumMember(Value = "DV212")]
		[Description("Dado não autorizado no consentimento")]
		DV212,

		/// <summary>
		/// Dado não amparado pela hipótese legal
		/// </summary>
		[EnumMember(Value = "DV213")]
		[Description("Dado não amparado pela hipótese legal")]
		DV213,

		/// <summary>
		/// Falha na autorização da Senatran
		/// </summary>
		[EnumMember(Value = "DV300")]
		[Description("Falha na autorização da Senatran")]
		DV300,

		/// <summary>
		/// Falha na autorização da Senatran: Cliente e anuente idênticos
		/// </summary>
		[EnumMember(Value = "DV301")]
		[Description("Falha na autorização da Senatran: Cliente e anuente idênticos")]
		DV301
	}
}
