/*
 * Defines one CSV row per registration agent and binds each property to a Portuguese column header
 * through CsvHelper Name attributes rather than by property name. When reading, headers must match
 * the attribute text, including accents and spacing, for CsvHelper to find a column. Most fields
 * are nullable strings, dates or enums, so absent values are allowed. Name, Identifier,
 * EmailAddress, Status, CreationDate and SchoolYear are non-nullable.
 */
using CsvHelper.Configuration.Attributes;
using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site.Classes.Csv;

public class RegistrationAgentCsvModel
{
    [Name("Nome")] public string Name { get; set; } = null!;
    /// <summary>
    /// Identifier is bound to the CPF column, so the header and the property name differ. Search by
    /// the header text when tracing this field.
    /// </summary>
    [Name("CPF")] public string Identifier { get; set; } = null!;
    [Name("Data de nascimento")] public DateTime? BirthDate { get; set; }
    [Name("Telefone")] public string? Phone { get; set; }
    [Name("E-mail")] public string EmailAddress { get; set; } = null!;
    [Name("Autoridade certificadora")] public string? CertificationAuthority { get; set; }
    [Name("Autoridade de registro")] public string? RegistrationAuthority { get; set; }
    [Name("Local de atendimento")] public string? ServicePlace { get; set; }
    /// <summary>
    /// Enum columns such as Status go through CsvHelper's enum conversion, which uses the member
    /// name as the text.
    /// </summary>
    [Name("Status")] public RegistrationAgentStatus Status { get; set; }
    [Name("Agente de validação")] public string? ValidationAgent { get; set; }
    [Name("Conferência sempre requerida")] public string? ConfirmationAlwaysRequired { get; set; }
    [Name("Agente de confirmação")] public string? ConfirmationAgent { get; set; }
    [Name("Permitir conferência em toda autoridade certificadora")] public string? AllowConfirmationInWholeCertificationAuthority { get; set; }
    [Name("Prevenção a fraude")] public string? FraudPrevention { get; set; }
    [Name("Data de criação")] public DateTimeOffset CreationDate { get; set; }
    [Name("Data de aprovação")] public DateTimeOffset? ApprovalDate { get; set; }
    [Name("Data de desabilitação")] public DateTimeOffset? DisableDate { get; set; }
    [Name("Número do documento")] public string? DocumentNumber { get; set; }
    [Name("Orgão emissor")] public string? DocumentExpediter { get; set; }
    [Name("UF do orgão emissor")] public string? DocumentFederativeUnit { get; set; }
    [Name("Nome da mãe")] public string? MotherName { get; set; }
    [Name("Nome social")] public string? SocialName { get; set; }
    [Name("País")] public string? Country { get; set; }
    [Name("CEP")] public string? ZipCode { get; set; }
    [Name("UF")] public string? State { get; set; }
    [Name("Cidade")] public string? City { get; set; }
    [Name("Endereço")] public string? Address { get; set; }
    [Name("Número do endereço")] public string? Number { get; set; }
    [Name("Bairro")] public string? District { get; set; }
    [Name("Complemento")] public string? AddressComplement { get; set; }
    /// <summary>
    /// The header here and on the three following lines asks whether biometrics or a certificate
    /// exists or was approved, while the properties carry id-like names. All four are plain
    /// nullable strings, so their content is whatever text the producer puts there.
    /// </summary>
    [Name("Possui biometria cadastrada")] public string? EnrollmentId { get; set; }
    [Name("Biometria aprovada")] public string? EnrollmentApproved { get; set; }
    [Name("Possui certificado cadastrado")] public string? CertificateBlobId { get; set; }
    [Name("Certificado aprovado")] public string? CertificateApproved { get; set; }
    [Name("Tipo do título de eleitor")] public VoterTitleTypes? VoterTitleType { get; set; }
    [Name("Título eleitoral")] public string? VoterTitleNumber { get; set; }
    [Name("Cidade eleitoral")] public string? VoterTitleCity { get; set; }
    [Name("UF eleitoral")] public string? VoterTitleState { get; set; }
    [Name("Zona eleitoral")] public string? VoterTitleZone { get; set; }
    [Name("Seção eleitoral")] public string? VoterTitleSection { get; set; }
    [Name("Escolaridade")] public EducationLevels? SchoolType { get; set; }
    [Name("Nome da instituição de ensino")] public string? SchoolName { get; set; }
    /// <summary>
    /// Unlike the other education and training fields, SchoolYear is a non-nullable int. An unset
    /// value is written as 0, and a blank cell in an input file cannot convert to it.
    /// </summary>
    [Name("Ano de conclusão do ensino")] public int SchoolYear { get; set; }
    [Name("Número da carteira de trabalho")] public string? WorkCardNumber { get; set; }
    [Name("Série da carteira de trabalho")] public string? WorkCardSeries { get; set; }
    [Name("Nome da entidade da grafoscopia")] public string? GraphoscopyEntityName { get; set; }
    [Name("Data de conclusão da grafoscopia")] public DateTime? GraphoscopyConclusionDate { get; set; }
    [Name("Nome da entidade de treinamento")] public string? TrainingEntityName { get; set; }
    [Name("Nome da data de conclusão de treinamento")] public DateTime? TrainingConclusionDate { get; set; }
    [Name("Tipo de treinamento")] public TrainingType? TrainingType { get; set; }
}
