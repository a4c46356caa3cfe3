/*
 * Lists the validation failure codes the client can report, each member carrying a Portuguese
 * message in a Description attribute. Members fall into ranges by subject: identity fields,
 * fingerprint, face, liveness, document, CNH QR Code, unavailable integration services and PIN
 * checks, followed by members with descriptive names. The message is read through reflection on
 * the attribute, because ToString returns the member name, such as DV010.
 */
using System.ComponentModel;

namespace Melsano.SerproClient.Api;

/// <summary>
/// No member sets an explicit value, so the underlying int follows declaration order from zero:
/// DV001 is 0, DV002 is 1 and DV010 is 2, so the number in a name is not its integer value.
/// Inserting, removing or reordering members shifts every later integer, breaking anything that
/// stores or compares them as numbers rather than by name.
/// </summary>
public enum ViolationCode
{
    /// <summary>
    /// General refusals: DV001 cites LGPD for a minor's data, DV002 says the data found lacks the
    /// minimum needed for validation.
    /// </summary>
    [Description("LGPD: Dados de menor de idade")]
    DV001,
    [Description("Dados encontrados na base não atendem aos requisitos mínimos para validação")]
    DV002,
    /// <summary>
    /// DV010 to DV022 reject single identity fields such as CPF, nationality, sex, CNH situation,
    /// UF and CNPJ.
    /// </summary>
    [Description("CPF inválido")]
    DV010,
    [Description("Nacionalidade inválida")]
    DV011,
    [Description("Tipo do documento inválido")]
    DV012,
    [Description("Sexo inválido")]
    DV013,
    [Description("Situação do CPF inválido")]
    DV014,
    [Description("Código da situação da CNH inválido")]
    DV016,
    [Description("Descrição da situação da CNH inválida")]
    DV017,
    [Description("UF inválida")]
    DV018,
    [Description("CNPJ inválido")]
    DV020,
    [Description("Código da situação cadastral inválido")]
    DV021,
    [Description("Porte inválido")]
    DV022,
    /// <summary>
    /// DV030 to DV036 cover fingerprint input: position, format, base64 decoding, corruption,
    /// quality, size and a duplicated position.
    /// </summary>
    [Description("Posição da impressão digital inválida")]
    DV030,
    [Description("Formato da imagem da impressão digital inválido")]
    DV031,
    [Description("Erro ao recuperar imagem da impressão digital codificada em base64")]
    DV032,
    [Description("Imagem da impressão digital corrompida ou fora do formato esperado")]
    DV033,
    [Description("Qualidade baixa da imagem da impressão digital")]
    DV034,
    [Description("Tamanho da imagem da impressão digital inválido")]
    DV035,
    [Description("Posição da impressão digital duplicada")]
    DV036,
    /// <summary>
    /// DV040 to DV047 cover face images, from no face in the bases to several faces in one image.
    /// </summary>
    [Description("Imagem da face não encontrada nas bases")]
    DV040,
    [Description("Não foi possível reconhecer a face na imagem")]
    DV041,
    [Description("Tamanho da imagem da face inválido")]
    DV042,
    [Description("Imagem da face corrompida ou fora do formato esperado")]
    DV043,
    [Description("Erro ao recuperar imagem da face codificada em base64")]
    DV044,
    [Description("Qualidade baixa da imagem da face")]
    DV045,
    [Description("Foi reconhecido mais de uma face na imagem")]
    DV046,
    [Description("Formato da imagem da face inválido")]
    DV047,
    /// <summary>
    /// Liveness checks: quality too low for the check, or the face not recognised as real.
    /// </summary>
    [Description("Baixa qualidade da imagem da face para checagem de vivacidade (liveness)")]
    DV061,
    [Description("Imagem da face não foi reconhecida como real na checagem de vivacidade (liveness)")]
    DV062,
    /// <summary>
    /// DV079 to DV089 cover the submitted document, from a missing file through decoding and
    /// recognition to a CPF that differs from the one informed.
    /// </summary>
    [Description("Documento obrigatório")]
    DV079,
    [Description("Formato do documento inválido")]
    DV080,
    [Description("Erro ao recuperar documento codificado em base64")]
    DV081,
    [Description("Arquivo do documento corrompida ou fora do formato esperado")]
    DV082,
    [Description("Tamanho do documento inválido")]
    DV083,
    [Description("O documento informado não foi reconhecido como válido")]
    DV084,
    [Description("Foi reconhecido mais de um documento")]
    DV085,
    [Description("Não foi possível recuperar o CPF no documento")]
    DV086,
    [Description("Não foi possível recuperar a foto da face no documento")]
    DV087,
    [Description("O CPF informado não pertence ao CPF do documento")]
    DV088,
    [Description("Quantidade de campos válidos recuperados do documento não é suficiente para validação")]
    DV089,

    /// <summary>
    /// Unlike the codes above, DV101 to DV112 are full sentences telling the user what to check or
    /// send again.
    /// </summary>
    [Description("Não foi possível carregar a imagem do QR Code. Verifique se o arquivo está correto e em boa qualidade")]
    DV101,
    [Description("A imagem do QR Code está corrompida ou em um formato inválido. Envie novamente uma imagem legível")]
    DV102,
    [Description("A imagem enviada está com tamanho inadequado. Enquadre bem o QR Code da CNH antes de enviar")]
    DV103,
    [Description("Não conseguimos identificar um QR Code na imagem. Certifique-se de que o QR Code da CNH esteja visível e focado")]
    DV104,
    [Description("Foram encontrados múltiplos QR Codes na imagem. Envie uma imagem contendo apenas o QR Code da CNH")]
    DV105,
    [Description("O QR Code não pôde ser validado. Verifique se ele corresponde a uma CNH válida e está legível")]
    DV106,
    [Description("O QR Code não está vinculado a uma CNH válida. Certifique-se de estar utilizando um documento oficial")]
    DV107,
    [Description("A imagem enviada não corresponde a uma CNH com QR Code. Verifique se está escaneando o documento correto")]
    DV108,
    [Description("O CPF informado não corresponde ao CPF presente no QR Code da CNH")]
    DV109,
    [Description("O QR Code não está relacionado a um documento de identificação do tipo CNH. Envie uma CNH válida com QR Code")]
    DV110,
    [Description("O QR Code não foi reconhecido como pertencente a uma CNH válida")]
    DV111,
    [Description("O QR Code fornecido não está associado a uma CNH. Verifique se o documento é oficial e recente")]
    DV112,

    /// <summary>
    /// DV150 to DV152 report the facial, fingerprint and QR code integration services as
    /// unavailable, not the input as invalid.
    /// </summary>
    [Description("Serviço de integração facial indisponível")]
    DV150,
    [Description("Serviço de integração digital indisponível")]
    DV151,
    [Description("Serviço de integração qrcode indisponível")]
    DV152,
   
    /// <summary>
    /// DV170 to DV173 concern the PIN and proof of life: PIN not found or expired, proof of life
    /// not yet done, attempts exceeded.
    /// </summary>
    [Description("PIN não encontrado")]
    DV170,
    [Description("Prova de vida ainda não realizada pelo usuário")]
    DV171,
    [Description("PIN expirado")]
    DV172,
    [Description("Quantidade de tentativas excedida")]
    DV173,
    // Codes of the facial and QR code validations named by the site (006).
    [Description("CPF não associado ao nome ou à data de nascimento")]
    CPFNotAssociatedNameOrBorndate,
    [Description("Foto de referência indisponível")]
    PictureReferenceUnavailable,
    [Description("Imagem da face desfocada")]
    BlurScore,
    [Description("CNH não encontrada no sistema consultado")]
    CNHNotFoundInRequestedSystem,
    [Description("Provedor ativo indisponível ou erro de E/S")]
    ActiveProviderOrIOERROR,
    [Description("Meio da foto seriamente comprometido")]
    PictureMediumIsSeriouslyImpaired,
    [Description("Informação referenciada pelo QR Code seriamente comprometida")]
    QRCodeReferencedInformationIsSeriouslyImpaired,
    [Description("Situação do documento de origem diferente de regular")]
    OriginDocumentSituationDifferentOfRegular,
    [Description("Documento sem restrições")]
    DocumentWithoutRestrictions,
    [Description("Categoria não habilitada")]
    CategoryNotEnabled,
}
