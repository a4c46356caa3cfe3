/*
 * Issues and reads back attribute certificates whose holder is identified by Nome and CPF and
 * whose role attribute carries the Cartorio data. ValidateOrder first checks the CPF and builds a
 * normalized copy of the order. GetCommonParametersAsync derives a display alias and search
 * keywords from the parameters. FormatAttributeCertificate writes the holder name and a RoleSyntax
 * attribute. The attribute's authority carries the Cartorio data as an ASN.1 otherName, and its
 * role name is a URI. DecodeAttributeCertificate reverses that layout, using DalvanexRoleEncoding
 * for the role URIs and DalvanexCartorioInfoAsn1 and DalvanexEnderecoAsn1 for the nested
 * sequences.
 */
using System.Text;
using AttributeCertificate = Melsano.Pki.AttributeCertificate;
using System.Text.RegularExpressions;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.Certificates.Attributes;
using Melsano.Pki.Issuer;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using NameModel = Melsano.Pki.Issuer.NameModel;
using GeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;
using GeneralNames = Org.BouncyCastle.Asn1.X509.GeneralNames;
using X509Attributes = Org.BouncyCastle.Asn1.X509.X509Attributes;

namespace Melsano.Amplia.Site.CertificateFormatting
{
    /// <summary>
    /// Formats and decodes DALVANEX attribute certificates. Public-key certificates are not supported,
    /// so both PK overrides throw.
    /// </summary>
    public class DalvanexCertificateFormatter :
        BaseCertificateFormatter<DalvanexCertificateParameters, DalvanexTemplateParameters>
    {
        private readonly ILogger<DalvanexCertificateFormatter> logger;

        public DalvanexCertificateFormatter(
            ILogger<DalvanexCertificateFormatter> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// These flags make the base class accept attribute-certificate calls and reject public-key
        /// calls before any cast takes place.
        /// </summary>
        protected override bool SupportsAttributeCertificates => true;

        protected override bool SupportsPublicKeyCertificates => false;

        protected override DalvanexTemplateParameters GetDefaultTemplate()
        {
            return new DalvanexTemplateParameters();
        }

        /// <summary>
        /// The DALVANEX template has no fields to compare, so this always reports no changes.
        /// </summary>
        protected override List<EntityChange> CompareTemplates(DalvanexTemplateParameters currentParameters, DalvanexTemplateParameters newParameters)
        {
            return new List<EntityChange>();
        }

        protected override CertificateCommonParameters GetCommonParametersAsync(DalvanexCertificateParameters certParams, DalvanexTemplateParameters templateParams)
        {
            // Builds "Nome (Funcao, Cartorio.Nome)" within 200 characters once the role part is
            // added. If Nome and Funcao would exceed the limit, the alias is Nome alone. If the
            // separator would not fit, the alias ends as "Nome (Funcao)". Otherwise the Cartorio
            // name is appended in full or truncated.
            var alias = new StringBuilder();
            alias.Append($"{certParams.Nome}");
            if (alias.Length + certParams.Funcao.ToString().Length + 3 <= 200)
            {
                alias.Append($" ({certParams.Funcao}");
                if (alias.Length + 4 <= 199)
                {
                    alias.Append($", ");
                    if (alias.Length + certParams.Cartorio.Nome.Length <= 199)
                    {
                        alias.Append($"{certParams.Cartorio.Nome}");
                    }
                    else
                    {
                        // Keeps just enough characters that the period and the closing parenthesis
                        // bring the alias to 200. Example: Nome "Ana" with Funcao Oficial gives
                        // "Ana (Oficial, ", length 14. A 190-character Cartorio name fails 14 +
                        // 190 <= 199, so 200 - 14 - 2 = 184 characters are kept. The period makes
                        // 199 and ")" makes 200.
                        alias.Append($"{certParams.Cartorio.Nome.Substring(0, 200 - alias.Length - 2)}");
                        alias.Append($".");
                    }
                }
                alias.Append(")");
            }

            // Keywords hold Nome and Cpf exactly as they appear in the parameters passed to this
            // method.
            return new CertificateCommonParameters
            {
                Alias = alias.ToString(),
                Keywords = new string[] { certParams.Nome, certParams.Cpf }
            };
        }

        protected override void FormatPKCertificate(PKCertificateGenerator certGen, DalvanexCertificateParameters certParams, DalvanexTemplateParameters templateParams, KeyMedia? keyMedia)
        {
            throw new NotSupportedException();
        }

        protected override DalvanexCertificateParameters ValidateOrder(DalvanexCertificateParameters certParams, DalvanexTemplateParameters templateParams)
        {
            // Rejects the order with ApiException(InvalidCpf) before anything is copied, so the
            // normalized result is built only for a CPF that passes Util.IsValidCpf.
            if (!Util.IsValidCpf(certParams.Cpf, true))
            {
                throw new ApiException(ErrorCodes.InvalidCpf, "Invalid CPF: " + certParams.Cpf);
            }

            // Returns a new object rather than editing the input. Cpf, Telefone and Cep lose their
            // punctuation through Util.RemovePunctuation, a null Telefone or Cep stays null, and
            // every other field is copied unchanged.
            var result = new DalvanexCertificateParameters
            {
                Nome = certParams.Nome,
                Cpf = Util.RemovePunctuation(certParams.Cpf),
                Funcao = certParams.Funcao,
                Cartorio = new DalvanexCartorioInfo
                {
                    Cns = certParams.Cartorio.Cns,
                    Numero = certParams.Cartorio.Numero,
                    Nome = certParams.Cartorio.Nome,
                    Oficial = certParams.Cartorio.Oficial,
                    Telefone = certParams.Cartorio.Telefone == null
                        ? null
                        : Util.RemovePunctuation(certParams.Cartorio.Telefone),
                    Site = certParams.Cartorio.Site,
                    Email = certParams.Cartorio.Email
                }
            };

            // When the order has no Endereco, the copy's Endereco stays as the new
            // DalvanexCartorioInfo initializes it. The ASN.1 constructor later substitutes an
            // empty address.
            if (certParams.Cartorio.Endereco != null)
            {
                var endereco = certParams.Cartorio.Endereco;
                result.Cartorio.Endereco = new DalvanexEndereco
                {
                    Logradouro = endereco.Logradouro,
                    Numero = endereco.Numero,
                    Complemento = endereco.Complemento,
                    Distrito = endereco.Distrito,
                    Comarca = endereco.Comarca,
                    Municipio = endereco.Municipio,
                    Estado = endereco.Estado,
                    Cep = endereco.Cep == null ? null : Util.RemovePunctuation(endereco.Cep)
                };
            }

            return result;
        }

        protected override void FormatAttributeCertificate(AttributeCertificateGenerator certGen, DalvanexCertificateParameters certParams, DalvanexTemplateParameters templateParams, PKCertificate issuer)
        {
            // The common name joins Nome and Cpf with a colon, which DecodeAttributeCertificate
            // splits again. The Cns goes into the organizational unit with a "CNS: " prefix, and
            // the Cartorio name goes into the organization.
            var holderNameModel = new NameModel
            {
                CommonName = certParams.Nome + ":" + certParams.Cpf,
                OrganizationalUnit = new string[] { "CNS: " + certParams.Cartorio.Cns },
                Organization = certParams.Cartorio.Nome,
                Country = "BR"
            };
            certGen.SetHolderName(NameGenerator.GenerateFromModel(holderNameModel,
                NameGeneratorTypePolicies.OnlyPrintableString));

            // The office data is DER-encoded and parsed back into an Asn1Object so it can be
            // wrapped as the explicit [0] value of an otherName tagged with
            // DalvanexCartorioInfoAsn1.Oid.
            var cartorioInfo = new DalvanexCartorioInfoAsn1(certParams.Cartorio);
            var cartorioAsn = Asn1Object.FromByteArray(
                Asn1Util.DerEncode(cartorioInfo));
            var gn = new GeneralName(
                GeneralName.OtherName,
                new DerSequence(
                    new DerObjectIdentifier(DalvanexCartorioInfoAsn1.Oid),
                    new DerTaggedObject(
                        true,
                        0,
                        cartorioAsn)));

            // RoleSyntax puts the otherName in the role authority and the URI from
            // DalvanexRoleEncoding in the role name. Encode throws NotSupportedException for any
            // role other than the three it maps, so formatting stops before the attribute is
            // added.
            var roleSyntax = new Org.BouncyCastle.Asn1.X509.RoleSyntax(
                new GeneralNames(gn),
                new GeneralName(GeneralName.UniformResourceIdentifier, DalvanexRoleEncoding.Encode(certParams.Funcao)));
            // The attribute is stored as DER bytes under the RoleSyntax attribute identifier.
            certGen.AddRawAttribute(X509Attributes.RoleSyntax.Id,
                roleSyntax.GetDerEncoded());
        }

        protected override DalvanexCertificateParameters DecodePKCertificate(PKCertificate certificate)
        {
            throw new NotSupportedException();
        }

        protected override DalvanexCertificateParameters DecodeAttributeCertificate(AttributeCertificate certificate)
        {
            string fullName = CryptoUtil.GetRequiredSubjectDN(certificate).CommonName;
            // The greedy first group makes the split happen at the last colon. For example,
            // "Ana:Lima:123" yields Nome "Ana:Lima" and Cpf "123". A common name without any colon
            // raises FormatException.
            var match = Regex.Match(fullName, @"^(.*):(.*)$");
            if (!match.Success)
                throw new FormatException($"Could not parse the holder's common name ({fullName})");

            // Only the first role is read, and First() throws InvalidOperationException when there
            // is none. The Cartorio data comes from the otherName whose type matches the OID
            // written by FormatAttributeCertificate.
            var roleAttr = certificate.Attributes.GetRoles().First();
            var cartorioOtherName = roleAttr.RoleAuthority.FindOtherName(DalvanexCartorioInfoAsn1.Oid);
            var cartorioInfo = Asn1Util.DecodeAs<DalvanexCartorioInfoAsn1>(cartorioOtherName.ValueEncoded);

            // The role name value is cast to Uri, and its AbsoluteUri is matched against the known
            // role strings. The stored Cpf is returned without the checks that ValidateOrder
            // applies.
            return new DalvanexCertificateParameters
            {
                Nome = match.Groups[1].Value,
                Cpf = match.Groups[2].Value,
                Funcao = DalvanexRoleEncoding.Decode(((Uri)roleAttr.RoleName.Value).AbsoluteUri),
                Cartorio = cartorioInfo.ToModel()
            };
        }
    }

    /// <summary>
    /// Maps DALVANEX roles to the URIs written in the role name. The constant strings are part of
    /// issued certificates.
    /// </summary>
    internal static class DalvanexRoleEncoding
    {
        public const string Oficial = "http://www.dalvanex.com.br/roles#oficial";
        public const string Substituto = "http://www.dalvanex.com.br/roles#substituto";
        public const string Escrevente = "http://www.dalvanex.com.br/roles#escrevente";
        public const string OficialObsolete = "http://www.dalvanex.com.br/roles#tabeliao";

        /// <summary>
        /// Only the three current roles are written; any other enum value throws
        /// NotSupportedException.
        /// </summary>
        public static string Encode(DalvanexRoles cargo)
        {
            switch (cargo)
            {
                case DalvanexRoles.Oficial: return Oficial;
                case DalvanexRoles.Substituto: return Substituto;
                case DalvanexRoles.Escrevente: return Escrevente;
                default:
                    throw new NotSupportedException($"DALVANEX cargo not supported: {cargo}");
            }
        }

        /// <summary>
        /// Decoding also accepts the obsolete Oficial URI and maps it to Oficial, so certificates
        /// that carry it still decode even though Encode never produces it. Unknown URIs throw
        /// NotSupportedException.
        /// </summary>
        public static DalvanexRoles Decode(string uri)
        {
            switch (uri)
            {
                case Oficial:
                case OficialObsolete:
                    return DalvanexRoles.Oficial;
                case Substituto: return DalvanexRoles.Substituto;
                case Escrevente: return DalvanexRoles.Escrevente;
                default:
                    throw new NotSupportedException($"DALVANEX cargo URI not recognized: {uri}");
            }
        }
    }

    /// <summary>
    /// The sequence element indices fix the field order in the DER encoding, so changing them would
    /// stop already issued certificates from decoding into the right fields. Elements marked
    /// UTF8String are encoded that way. The others use the default string type of
    /// Asn1SequenceElement.
    /// </summary>
    [Asn1Sequence]
    internal class DalvanexCartorioInfoAsn1
    {
        /// <summary>
        /// Identifies the otherName that holds this sequence. FormatAttributeCertificate writes it,
        /// and DecodeAttributeCertificate looks the otherName up by the same value.
        /// </summary>
        public const string Oid = "1.3.6.1.4.1.43373.1.1";

        [Asn1SequenceElement(0)]
        public string Cns { get; set; }

        [Asn1SequenceElement(1)]
        public string Numero { get; set; }
        [Asn1SequenceElement(2, Asn1PrimitiveTypes.UTF8String)]

        public string Nome { get; set; }
        [Asn1SequenceElement(3, Asn1PrimitiveTypes.UTF8String)]

        public string Oficial { get; set; }

        [Asn1SequenceElement(4)]
        public DalvanexEnderecoAsn1 Endereco { get; set; }

        [Asn1SequenceElement(5)]
        public string Telefone { get; set; }

        [Asn1SequenceElement(6)]
        public string Site { get; set; }

        [Asn1SequenceElement(7)]
        public string Email { get; set; }

        public DalvanexCartorioInfoAsn1()
        {
        }

        /// <summary>
        /// Replaces every null with an empty string and a missing Endereco with an empty
        /// DalvanexEndereco, so each of the eight elements is present when encoded. As a result, a
        /// decoded certificate yields empty strings where the order had nulls.
        /// </summary>
        public DalvanexCartorioInfoAsn1(DalvanexCartorioInfo model)
        {
            Cns = model.Cns ?? "";
            Numero = model.Numero ?? "";
            Nome = model.Nome ?? "";
            Oficial = model.Oficial ?? "";
            Endereco = new DalvanexEnderecoAsn1(model.Endereco ?? new DalvanexEndereco());
            Telefone = model.Telefone ?? "";
            Site = model.Site ?? "";
            Email = model.Email ?? "";
        }

        public DalvanexCartorioInfo ToModel()
        {
            // Endereco?.ToModel() leaves the address null when the decoded sequence has none.
            return new DalvanexCartorioInfo
            {
                Cns = Cns,
                Numero = Numero,
                Nome = Nome,
                Oficial = Oficial,
                Endereco = Endereco?.ToModel(),
                Telefone = Telefone,
                Site = Site,
                Email = Email
            };
        }
    }

    /// <summary>
    /// This address sequence is nested as element 4 of DalvanexCartorioInfoAsn1. Most fields are
    /// UTF8String, while Estado and Cep use the attribute's default string type.
    /// </summary>
    [Asn1Sequence]
    public class DalvanexEnderecoAsn1
    {
        [Asn1SequenceElement(0, Asn1PrimitiveTypes.UTF8String)]
        public string Logradouro { get; set; }
        
        [Asn1SequenceElement(1, Asn1PrimitiveTypes.UTF8String)]
        public string Numero { get; set; }
        [Asn1SequenceElement(2, Asn1PrimitiveTypes.UTF8String)]

        public string Complemento { get; set; }
        [Asn1SequenceElement(3, Asn1PrimitiveTypes.UTF8String)]

        public string Distrito { get; set; }
        [Asn1SequenceElement(4, Asn1PrimitiveTypes.UTF8String)]

        public string Comarca { get; set; }
        [Asn1SequenceElement(5, Asn1PrimitiveTypes.UTF8String)]

        public string Municipio { get; set; }

        [Asn1SequenceElement(6)]
        public string Estado { get; set; }

        [Asn1SequenceElement(7)]
        public string Cep { get; set; }

        public DalvanexEnderecoAsn1()
        {
        }

        /// <summary>
        /// As in the Cartorio constructor, nulls become empty strings, so the encoded sequence
        /// carries all eight fields.
        /// </summary>
        public DalvanexEnderecoAsn1(DalvanexEndereco model)
        {
            Logradouro = model.Logradouro ?? "";
            Numero = model.Numero ?? "";
            Complemento = model.Complemento ?? "";
            Distrito = model.Distrito ?? "";
            Comarca = model.Comarca ?? "";
            Municipio = model.Municipio ?? "";
            Estado = model.Estado ?? "";
            Cep = model.Cep ?? "";
        }

        public DalvanexEndereco ToModel()
        {
            return new DalvanexEndereco
            {
                Logradouro = Logradouro,
                Numero = Numero,
                Complemento = Complemento,
                Distrito = Distrito,
                Comarca = Comarca,
                Municipio = Municipio,
                Estado = Estado,
                Cep = Cep
            };
        }
    }
}
