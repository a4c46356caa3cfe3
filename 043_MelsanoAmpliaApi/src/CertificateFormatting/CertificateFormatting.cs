using Melsano.DataAnnotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Melsano.Amplia.Api.CertificateFormatting
{

    #region Base classes

    /// <summary>
    /// Base for per-format template parameters. Format is the discriminator that Decode uses to
    /// pick the concrete subclass, so each subclass must return a fixed value.
    /// </summary>
    public abstract class TemplateParameters
    {
        /// <summary>
        /// Computed and get-only. On decode the JSON "Format" value only chooses the subclass;
        /// ToObject cannot set it back.
        /// </summary>
        public abstract CertificateFormats Format { get; }

        /// <summary>
        /// Null properties are left out of the output, and enums are written as member names. Those
        /// names are what Decode later parses with Enum.TryParse.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = new List<JsonConverter> { new StringEnumConverter() }
        };

        /// <summary>
        /// Produces compact JSON such as {"Format":"Ssl",...}, which Decode can read back because
        /// the format name is written as text.
        /// </summary>
        public static string Encode(TemplateParameters parameters)
        {
            return JsonConvert.SerializeObject(parameters, Formatting.None, SerializerSettings);
        }

        /// <summary>
        /// Any parse failure becomes a FormatException, including a null input, which Json.NET
        /// rejects. Well-formed JSON that is not an object still parses here and is rejected by
        /// Decode.
        /// </summary>
        public static TemplateParameters DecodeJson(string json)
        {
            object obj;
            try
            {
                // With no target type, Json.NET returns a JObject for objects, a JArray for
                // arrays, or a primitive or null for literals. Only the JObject case goes on.
                obj = JsonConvert.DeserializeObject(json);
            }
            catch (Exception ex)
            {
                throw new FormatException("Invalid template parameters JSON", ex);
            }

            return Decode(obj);
        }

        public static TemplateParameters Decode(object value)
        {
            if (!(value is JObject))
                throw new FormatException("Bad parameters (not an object)");
            var job = (JObject)value;

            // The lookup ignores case, so "format" and "FORMAT" are both accepted.
            JToken formatJson = job.GetValue("Format", StringComparison.OrdinalIgnoreCase);
            if (formatJson == null)
                throw new FormatException("Missing \"Format\" field");
            // A numeric token converts to text, so 2 becomes "2". A JSON null gives a null name,
            // which TryParse rejects.
            String formatName = formatJson.Value<string>();
            // TryParse also accepts numeric strings, even undefined ones such as "99". Those parse
            // without error and fall through the switch to NotSupportedException.
            if (Enum.TryParse(formatName, true, out CertificateFormats format))
            {
                // Each format needs its own case. A CertificateFormats member with no case here
                // decodes to NotSupportedException.
                switch (format)
                {
                    case CertificateFormats.PkiBrazil:
                        // ToObject uses Json.NET's default settings, not SerializerSettings. Enum
                        // values given as names or numbers are both read.
                        return job.ToObject<PkiBrazilTemplateParameters>();
                    case CertificateFormats.Ssl:
                        return job.ToObject<SslTemplateParameters>();
                    case CertificateFormats.Daltalin:
                        return job.ToObject<DaltalinTemplateParameters>();
                    case CertificateFormats.DaltalinCA:
                        return job.ToObject<DaltalinCATemplateParameters>();
                    case CertificateFormats.Cie:
                        return job.ToObject<CieTemplateParameters>();
                    case CertificateFormats.Dalvanex:
                        return job.ToObject<DalvanexTemplateParameters>();
                    case CertificateFormats.Custom:
                        return job.ToObject<CustomTemplateParameters>();
                    case CertificateFormats.PrivateID:
                        return job.ToObject<PrivateIDTemplateParameters>();
                    case CertificateFormats.EcuadorCydetor:
                        return job.ToObject<EcuadorCydetorTemplateParameters>();
                    case CertificateFormats.Ixnoto:
                        return job.ToObject<IxnotoTemplateParameters>();
                    case CertificateFormats.PkiParaguay:
                        return job.ToObject<PkiParaguayTemplateParameters>();
                    case CertificateFormats.BRLaboral:
                        return job.ToObject<BRLaboralTemplateParameters>();
                    case CertificateFormats.PkiCaboVerde:
                        return job.ToObject<PkiCaboVerdeTemplateParameters>();
                }
            }

            // Reached for unknown names, a null name and defined numbers without a case. An empty
            // name leaves the message ending after the colon.
            throw new NotSupportedException("Certificate format not supported: " + formatName);
        }
    }

    #endregion


    #region Certificate Templates

    /// <summary>
    /// Type is non-nullable here, so if the property is missing from the JSON it takes the enum's
    /// default value.
    /// </summary>
    public class PkiParaguayTemplateParameters : TemplateParameters
    {
        public override CertificateFormats Format => CertificateFormats.PkiParaguay;

        public PkiParaguayCertificateTypes Type { get; set; }
    }

    #endregion


    #region Certificate Formats

    /// <summary>
    /// Type is nullable in these issuance parameters, unlike the template, so "not given" stays
    /// distinct from any member.
    /// </summary>
    public class PkiParaguayCertificateParameters : CertificateParameters
    {
        public override CertificateFormats Format => CertificateFormats.PkiParaguay;

        /// <summary>
        /// Type of Paraguay certificate (natural or legal person)
        /// </summary>
        public PkiParaguayCertificateTypes? Type { get; set; }

        /// <summary>
        /// Given names
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string GivenNames { get; set; }

        /// <summary>
        /// Surnames
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Surnames { get; set; }

        /// <summary>
        /// Civil identification document type
        /// </summary>
        [RequiredNonDefault]
        public PkiParaguayDocumentTypes DocumentType { get; set; }

        /// <summary>
        /// Civil identification document number
        /// </summary>
        [Required]
        [MaxLength(20)]
        [RegularExpression(@"^[A-Za-z0-9]+$")]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Organiztion name
        /// </summary>
        [MaxLength(200)]
        public string Organization { get; set; }

        /// <summary>
        /// Subject O?U
        /// </summary>
        public string OrganizationalUnit { get; set; }

        /// <summary>
        /// Name of the application that signs or authenticates
        /// </summary>
        [MaxLength(200)]
        public string Application { get; set; }

        /// <summary>
        /// RUC of the organization on the certificate
        /// </summary>
        public string Ruc { get; set; }

        /// <summary>
        /// Title of the bearer
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// E-mail address
        /// </summary>
        [MaxLength(200)]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Phone number
        /// </summary>
        public string PhoneNumber { get; set; }
    }

    #endregion


#region Templates for Private ID format

    /// <summary>
    /// The identity type is identified by OID. The alias is optional.
    /// </summary>
    public class PrivateIDTemplateParameters : TemplateParameters
    {
        public override CertificateFormats Format => CertificateFormats.PrivateID;

        /// <summary>
        /// OID of the identity type
        /// </summary>
        [Required]
        public string IdentityTypeOid { get; set; }

        /// <summary>
        /// Alias of the identity type
        /// </summary>
        public string IdentityTypeAlias { get; set; }
    }

    #endregion

    #region Certificate parameters for Private ID format

    /// <summary>
    /// IDNumber's pattern limits it to the characters listed in its remarks. Name and Cpf have no
    /// pattern.
    /// </summary>
    public class PrivateIDCertificateParameters : CertificateParameters
    {
        public override CertificateFormats Format => CertificateFormats.PrivateID;

        /// <summary>
        /// Subject name
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Subject Cpf
        /// </summary>
        [Required]
        public string Cpf { get; set; }

        /// <summary>
        /// ID number
        /// </summary>
        /// <remarks>
        /// Azure Keyvault accepts only certificates with subject name containing letters, digits and the following punctuation: '()+,-./:=?
        /// </remarks>
        [Required]
        [RegularExpression(@"^[A-Za-z0-9 '()+,\-./:=?]+$")]
        public string IDNumber { get; set; }
    }

    #endregion

#region Templates for SSL format

    /// <summary>
    /// Decoded when Format is Ssl. Null lists are omitted by Encode rather than written as empty
    /// arrays.
    /// </summary>
    public class SslTemplateParameters : TemplateParameters
    {
        public override CertificateFormats Format => CertificateFormats.Ssl;

        /// <summary>
        /// List of key usage extensions
        /// </summary>
        public List<KeyUsages> KeyUsages { get; set; }

        /// <summary>
        /// List of extended key usage extensions
        /// </summary>
        public List<ExtendedKeyUsages> ExtendedKeyUsages { get; set; }

        /// <summary>
        /// Qualified certificate statements extentsion that might be inserted
        /// </summary>
        public QualifiedCertificateStatementsModel QualifiedStatements { get; set; }
    }

    #endregion


    #region Certificate request parameters for SSL format

    /// <summary>
    /// Every property besides Format is optional. A null DnsNames and an empty list are different
    /// JSON: Encode omits the first and writes [] for the second.
    /// </summary>
    public class SslCertificateParameters : CertificateParameters
    {
        public override CertificateFormats Format => CertificateFormats.Ssl;

        /// <summary>
        /// Subject alternative names (optional)
        /// </summary>
        public List<string> DnsNames { get; set; }

        /// <summary>
        /// Subject name (optional)
        /// </summary>
        public NameModel SubjectName { get; set; }

        /// <summary>
        /// List of key usage extensions
        /// </summary>
        public List<KeyUsages> KeyUsages { get; set; }

        /// <summary>
        /// List of extended key usage extensions
        /// </summary>
        public List<ExtendedKeyUsages> ExtendedKeyUsages { get; set; }

        /// <summary>
        /// Qualified certificate statements extentsion that might be inserted
        /// </summary>
        public QualifiedCertificateStatementsModel QualifiedStatements { get; set; }

        /// <summary>
        /// Organization identifier extentsion that might be inserted
        /// </summary>
        public SslOrganizationIdentifierModel OrganizationIdentifier { get; set; }
    }

    #endregion

    #region Organization identifier

    /// <summary>
    /// All three parts are required, so a partial identifier fails validation.
    /// </summary>
    public class SslOrganizationIdentifierModel
    {
        /// <summary>
        /// Registration scheme as described in ETSI EN 319 412-1
        /// </summary>
        [Required]
        public string RegistrationScheme { get; set; }

        /// <summary>
        /// Registration country as described in ETSI EN 319 412-1
        /// </summary>
        [Required]
        public string RegistrationCountry { get; set; }

        /// <summary>
        /// Registration reference as described in ETSI EN 319 412-1
        /// </summary>
        [Required]
        public string RegistrationReference { get; set; }
    }

    #endregion

    #region Validation attributes for PkiCaboVerde format

    /// <summary>
    /// Marks a property as required only for the listed PkiCaboVerde certificate types. It holds
    /// the types and has no checking logic of its own.
    /// </summary>
    public class RequiredForPkiCaboVerdeTypesAttribute : Attribute
    {
        /// <summary>
        /// Certificate types for which the property is required
        /// </summary>
        public List<PkiCaboVerdeCertificateTypes> Types { get; private set; }

        /// <summary>
        /// The params array is copied into a new list. No arguments gives an empty list, and an
        /// explicit null array throws ArgumentNullException.
        /// </summary>
        public RequiredForPkiCaboVerdeTypesAttribute(params PkiCaboVerdeCertificateTypes[] types)
        {
            Types = new List<PkiCaboVerdeCertificateTypes>(types);
        }
    }

    #endregion

}
