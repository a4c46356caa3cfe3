using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Amplia.Api;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Entities;

/// <summary>
/// SSL certificate type settings. Lists and enums are kept in [NotMapped] properties; the string
/// properties next to them are what gets stored.
/// </summary>
public class SslCertificateType : CertificateType
{
    /// <summary>
    /// Formato do certificado.
    /// </summary>
    public override CertificateFormats Format => CertificateFormats.Ssl;

    /// <summary>
    /// Usos da chave.
    /// </summary>
    [NotMapped]
    public List<KeyUsages> KeyUsages { get; set; }
    /// <summary>
    /// Stored form of KeyUsages. A null list is stored as null, and an empty list is stored as
    /// "[]". Reading null or an empty string gives a null list, not an empty one.
    /// </summary>
    public string KeyUsagesJson
    {
        get
        {
            return (this.KeyUsages == null) ? null : JsonConvert.SerializeObject(this.KeyUsages, Constants.DatabaseJsonSerializerSettings);
        }
        set
        {
            this.KeyUsages = (string.IsNullOrEmpty(value) == false) ? JsonConvert.DeserializeObject<List<KeyUsages>>(value) : null;
        }
    }

    /// <summary>
    /// Usos estendidos da chave.
    /// </summary>
    [NotMapped]
    public List<ExtendedKeyUsages> ExtendedKeyUsages { get; set; }
    /// <summary>
    /// Stored form of ExtendedKeyUsages. It follows the same null and empty rules as KeyUsagesJson.
    /// </summary>
    public string ExtendedKeyUsagesJson
    {
        get
        {
            return (this.ExtendedKeyUsages == null) ? null : JsonConvert.SerializeObject(this.ExtendedKeyUsages, Constants.DatabaseJsonSerializerSettings);
        }
        set
        {
            this.ExtendedKeyUsages = (string.IsNullOrEmpty(value) == false) ? JsonConvert.DeserializeObject<List<ExtendedKeyUsages>>(value) : null;
        }
    }

    /// <summary>
    /// Inclui nos certificados emitidos a declaração do titular sobre o uso das informações do certificado?
    /// </summary>
    public bool IncludeComplianceStatement { get; set; }

    /// <summary>
    /// Classificação do certificado qualificado.
    /// </summary>
    [NotMapped]
    public QualifiedCertificateTypes? QualifiedType { get; set; }

    /// <summary>
    /// Código da qualificação do certificado.
    /// </summary>
    [MaxLength(2)]
    public string QualifiedTypeCode
    {
        get
        {
            if (this.QualifiedType == null) return null;
            // The dictionary indexer throws KeyNotFoundException for an enum member without an
            // entry. Any new QualifiedCertificateTypes value needs a code in QualifiedTypeCodes.
            return QualifiedTypeCodes[this.QualifiedType.Value];
        }
        set
        {
            // Null or empty means no qualification. An unknown code throws KeyNotFoundException
            // when the row is materialized.
            this.QualifiedType = (string.IsNullOrEmpty(value) == false) ? QualifiedTypesByCode[value] : null;
        }
    }

    /// <summary>
    /// Codes must fit MaxLength(2) and must be unique. The reverse map is built with ToDictionary,
    /// which throws on a duplicate code while the type initializes.
    /// </summary>
    private static readonly Dictionary<QualifiedCertificateTypes, string> QualifiedTypeCodes = new()
    {
        { QualifiedCertificateTypes.Personal, "SG" },
        { QualifiedCertificateTypes.Professional, "SL" },
        { QualifiedCertificateTypes.Company, "WA" },
    };

    /// <summary>
    /// This field must stay declared below QualifiedTypeCodes. Static fields initialize in textual
    /// order, so moving it above would read a null dictionary.
    /// </summary>
    private static readonly Dictionary<string, QualifiedCertificateTypes> QualifiedTypesByCode = QualifiedTypeCodes.ToDictionary(e => e.Value, e => e.Key);

    /// <summary>
    /// Número máximo de nomes alternativos que podem ser inseridos na extensão dnsName (SAN) dos certificados emitidos.
    /// </summary>
    public int MaxAlternativeDnsNames { get; set; }

    //------------------------------------------ CertificateFieldModes --------------------------------------------------------

    /// <summary>
    /// Configuração do campo serialNumber do sujeito. "Required" indica que o campo é obrigatório e "Prohibited" indica que o campo é bloqueado para edição e será ignorado mesmo se for informado na solicitação. Nos certificados de equipamentos este campo será sempre preenchido com a placa do equipamento mesmo que esteja configurado como "Prohibited".
    /// </summary>
    [NotMapped]
    public CertificateFieldModes SerialNumberMode { get; set; }

    /// <summary>
    /// Código para configuração do campo serialNumber do sujeito. R=Required, P=Prohibited.
    /// </summary>
    [Required, MaxLength(3)]
    public string SerialNumberModeCode
    {
        get
        {
            // The stored code must fit MaxLength(3).
            return EnumEncoding.GetCode(this.SerialNumberMode);
        }
        set
        {
            this.SerialNumberMode = EnumEncoding.GetValue<CertificateFieldModes>(value);
        }
    }

    /// <summary>
    /// Configuração do campo countryName do sujeito. "Required" indica que o campo é obrigatório e "Prohibited" indica que o campo é bloqueado para edição e será ignorado mesmo se for informado na solicitação. Exceção: Certificados de Extended Validation deverão ter este campo igual a "Required".
    /// </summary>
    [NotMapped]
    public CertificateFieldModes EVCountryMode { get; set; }

    /// <summary>
    /// Código para configuração do campo countryName do sujeito em EV. R=Required, P=Prohibited.
    /// </summary>
    [Required, MaxLength(3)]
    public string EVCountryModeCode
    {
        get
        {
            return EnumEncoding.GetCode(this.EVCountryMode);
        }
        set
        {
            this.EVCountryMode = EnumEncoding.GetValue<CertificateFieldModes>(value);
        }
    }

    //------------------------------------------ CertificateFieldModes --------------------------------------------------------

    /// <summary>
    /// Identificador do esquema de registro da ICP-Brasil (campo OrganizationIdentifier), estando em branco será utilizado o padrão NTR.
    /// </summary>
    [MaxLength(3)]
    public string RegistrationSchemeIdentifier { get; set; }

    /// <summary>
    /// Código do país do jurisdictionCountryName em EV.
    /// </summary>
    [MaxLength(2)]
    public string LegislationCountryCode { get; set; }

}
