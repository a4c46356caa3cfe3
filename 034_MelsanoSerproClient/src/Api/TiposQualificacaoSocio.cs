using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

/// <summary>
/// Maps a partner's qualification from the two-digit code text in the CNPJ reply to a member, with
/// Description holding the Portuguese display label. Codes are sparse, so the underlying enum
/// number never equals the code; Socio has value 8 but code "22". Persisting or comparing by the
/// integer therefore breaks if a member is inserted, while the EnumMember text stays stable. The
/// same code may appear in TiposQualificacaoRepresentanteLegalSocio under a different integer.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum TiposQualificacaoSocio
{
	/// <summary>
	/// Code "05" is zero-padded, so the text must match with its leading zero.
	/// </summary>
	[System.ComponentModel.Description("Administrador")]
	[EnumMember(Value = "05")]
	Administrador,

	/// <summary>
	/// The member name contains "ç" and stays as written; only the EnumMember text is used on the
	/// wire.
	/// </summary>
	[System.ComponentModel.Description("Conselheiro de Administração")]
	[EnumMember(Value = "08")]
	ConselheiroAdministração,

	/// <summary>
	/// Codes jump from "08" to "10" here; "09" appears only in the representative enum as Curador.
	/// </summary>
	[System.ComponentModel.Description("Diretor")]
	[EnumMember(Value = "10")]
	Diretor,

	[System.ComponentModel.Description("Presidente")]
	[EnumMember(Value = "16")]
	Presidente,

	[System.ComponentModel.Description("Procurador")]
	[EnumMember(Value = "17")]
	Procurador,

	[System.ComponentModel.Description("Secretário")]
	[EnumMember(Value = "18")]
	Secretario,

	[System.ComponentModel.Description("Sociedade Consorciada")]
	[EnumMember(Value = "20")]
	SociedadeConsorciada,

	[System.ComponentModel.Description("Sociedade Filiada")]
	[EnumMember(Value = "21")]
	SociedadeFiliada,

	/// <summary>
	/// The plain partner entry; the members that follow narrow it by capital, role, capacity or
	/// residence.
	/// </summary>
	[System.ComponentModel.Description("Sócio")]
	[EnumMember(Value = "22")]
	Socio,

	[System.ComponentModel.Description("Sócio Capitalista")]
	[EnumMember(Value = "23")]
	SocioCapitalista,

	[System.ComponentModel.Description("Sócio Comanditado")]
	[EnumMember(Value = "24")]
	SocioComanditado,

	[System.ComponentModel.Description("Sócio Comanditário")]
	[EnumMember(Value = "25")]
	SocioComanditario,

	[System.ComponentModel.Description("Sócio de Indústria")]
	[EnumMember(Value = "26")]
	SocioIndustria,

	/// <summary>
	/// Code "27" sits between "26" and "28" and has no member, so a reply carrying it fails to
	/// parse.
	/// </summary>
	[System.ComponentModel.Description("Sócio-Gerente")]
	[EnumMember(Value = "28")]
	SocioGerente,

	/// <summary>
	/// "29" and "30" split partners lacking full capacity into adults and minors; "67" and "68"
	/// repeat the split for titulares.
	/// </summary>
	[System.ComponentModel.Description("Sócio Incapaz ou Relat.Incapaz (exceto menor)")]
	[EnumMember(Value = "29")]
	SocioIncapaz,

	[System.ComponentModel.Description("Sócio Menor (Assistido/Representado)")]
	[EnumMember(Value = "30")]
	SocioMenor,

	[System.ComponentModel.Description("Sócio Ostensivo")]
	[EnumMember(Value = "31")]
	SocioOstensivo,

	[System.ComponentModel.Description("Tesoureiro")]
	[EnumMember(Value = "33")]
	Tesoureiro,

	/// <summary>
	/// From here, pairs separate residence abroad from residence in Brazil: "37" and "38" abroad,
	/// "47" and "48" in Brazil.
	/// </summary>
	[System.ComponentModel.Description("Sócio Pessoa Jurídica Domiciliado no Exterior")]
	[EnumMember(Value = "37")]
	SocioPessoaJuridicaExterior,

	[System.ComponentModel.Description("Sócio Pessoa Física Residente ou Domiciliado no Exterior")]
	[EnumMember(Value = "38")]
	SocioPessoaFisicaExterior,

	[System.ComponentModel.Description("Sócio Pessoa Física Residente no Brasil")]
	[EnumMember(Value = "47")]
	SocioPessoaFisicaBrasil,

	[System.ComponentModel.Description("Sócio Pessoa Jurídica Domiciliado no Brasil")]
	[EnumMember(Value = "48")]
	SocioPessoaJuridicaBrasil,

	[System.ComponentModel.Description("Sócio-Administrador")]
	[EnumMember(Value = "49")]
	SocioAdministrador,

	[System.ComponentModel.Description("Sócio com Capital")]
	[EnumMember(Value = "52")]
	SocioComCapital,

	[System.ComponentModel.Description("Sócio sem Capital")]
	[EnumMember(Value = "53")]
	SocioSemCapital,

	/// <summary>
	/// Codes "50" and "51" are skipped between SocioAdministrador and SocioComCapital.
	/// </summary>
	[System.ComponentModel.Description("Fundador")]
	[EnumMember(Value = "54")]
	Fundador,

	[System.ComponentModel.Description("Sócio Comanditado Residente no Exterior")]
	[EnumMember(Value = "55")]
	SocioComanditadoExterior,

	[System.ComponentModel.Description("Sócio Comanditário Pessoa Física Residente no Exterior")]
	[EnumMember(Value = "56")]
	SocioComanditarioPessoaFisicaExterior,

	[System.ComponentModel.Description("Sócio Comanditário Pessoa Jurídica Domiciliado no Exterior")]
	[EnumMember(Value = "57")]
	SocioComanditarioPessoaJuridicaExterior,

	[System.ComponentModel.Description("Sócio Comanditário Incapaz")]
	[EnumMember(Value = "58")]
	SocioComanditarioIncapaz,

	/// <summary>
	/// Codes "60" to "62" and "64" have no members.
	/// </summary>
	[System.ComponentModel.Description("Produtor Rural")]
	[EnumMember(Value = "59")]
	ProdutorRural,

	[System.ComponentModel.Description("Cotas em Tesouraria")]
	[EnumMember(Value = "63")]
	CotasTesouraria,

	/// <summary>
	/// "65" to "68" and "78" to "79" cover titulares, split by person type, residence and capacity.
	/// </summary>
	[System.ComponentModel.Description("Titular Pessoa Física Residente ou Domiciliado no Brasil")]
	[EnumMember(Value = "65")]
	TitularPessoaFisicaBrasil,

	[System.ComponentModel.Description("Titular Pessoa Física Residente ou Domiciliado no Exterior")]
	[EnumMember(Value = "66")]
	TitularPessoaFisicaExterior,

	[System.ComponentModel.Description("Titular Pessoa Física Incapaz ou Relativamente Incapaz (exceto menor)")]
	[EnumMember(Value = "67")]
	TitularPessoaFisicaIncapaz,

	[System.ComponentModel.Description("Titular Pessoa Física Menor (Assistido/Representado)")]
	[EnumMember(Value = "68")]
	TitularPessoaFisicaMenor,

	/// <summary>
	/// Codes "70" to "75" repeat the roles of "05", "08", "10", "16", "49" and "54" for holders
	/// resident abroad.
	/// </summary>
	[System.ComponentModel.Description("Administrador Residente ou Domiciliado no Exterior")]
	[EnumMember(Value = "70")]
	AdministradorExterior,

	[System.ComponentModel.Description("Conselheiro de Administração Residente ou Domiciliado no Exterior")]
	[EnumMember(Value = "71")]
	ConselheiroAdministracaoExterior,

	[System.ComponentModel.Description("Diretor Residente ou Domiciliado no Exterior")]
	[EnumMember(Value = "72")]
	DiretorExterior,

	[System.ComponentModel.Description("Presidente Residente ou Domiciliado no Exterior")]
	[EnumMember(Value = "73")]
	PresidenteExterior,

	[System.ComponentModel.Description("Sócio-Administrador Residente ou Domiciliado no Exterior")]
	[EnumMember(Value = "74")]
	SocioAdministradorExterior,

	[System.ComponentModel.Description("Fundador Residente ou Domiciliado no Exterior")]
	[EnumMember(Value = "75")]
	FundadorExterior,

	/// <summary>
	/// Code "76" has no resident-abroad or Brazil variant.
	/// </summary>
	[System.ComponentModel.Description("Protetor")]
	[EnumMember(Value = "76")]
	Protetor,

	[System.ComponentModel.Description("Vice-Presidente")]
	[EnumMember(Value = "77")]
	VicePresidente,

	/// <summary>
	/// Codes "78" and "79" split titulares that are legal persons by domicile, Brazil or abroad.
	/// </summary>
	[System.ComponentModel.Description("Titular Pessoa Jurídica Domiciliada no Brasil")]
	[EnumMember(Value = "78")]
	TitularPessoaJuridicaBrasil,

	[System.ComponentModel.Description("Titular Pessoa Jurídica Domiciliada no Exterior")]
	[EnumMember(Value = "79")]
	TitularPessoaJuridicaExterior
}
