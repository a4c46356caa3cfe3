using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Types of identifiers
/// </summary>
public enum IdentifierTypes {
    /// <summary>
    /// Identifier of Brazilian individual taxpayer (Cadastro de Pessoa Física)
    /// </summary>
    [Code("CPF")]
	Cpf = 0,
	/// <summary>
	/// Ecuador
	/// </summary>
	[Code("CYDETOR")]
	EcuadorCydetorId,
	/// <summary>
	/// Para Registro Civil de Personas del Paraguay
	/// </summary>
	[Code("PCI")]
	ParaguayCedulaIdentidad,
	/// <summary>
	/// Para Registro Tributário del Paraguay
	/// </summary>
	[Code("RUC")]
	ParaguayRuc,
	/// <summary>
	/// Para Registro Civil de Personas del Paraguay para extranjero
	/// </summary>
	[Code("PPS")]
	ParaguayPassport,
    /// <summary>
    /// Passport
    /// </summary>
    [Code("PAS")]
	Passport,
    /// <summary>
    /// Social Security Number (USA)
    /// </summary>
	[Code("SSN")]
	Ssn,
    /// <summary>
    /// Individual Taxpayer Identification Number (USA)
    /// </summary>
	[Code("ITN")]
    Itin,
    /// <summary>
    /// Employer Identification Number (USA)
    /// </summary>
	[Code("EIN")]
    Ein,
	[Code("NUI")]
	NumericUserId,
	[Code("GID")]
	GrantId,
	[Code("PJ")]
	Cnpj,
	[Code("CCN")]
	CertificateCommonName,
	[Code("IBG")]
	IBGEMunicipalityCode,
	[Code("XCP")]
	XspaceCPF,
	[Code("EML")]
	Email,
	// Members the site uses that this version lacked (appended).
	[Melsano.DataAnnotations.Code("EID")]
	EcuadorId,
	[Melsano.DataAnnotations.Code("PID")]
	ParaguayId,
	Ruc
}
