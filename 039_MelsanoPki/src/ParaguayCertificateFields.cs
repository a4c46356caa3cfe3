using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.Pki
{
    /// <summary>
    /// Campos de certificado de assinatura expedido por emissores credenciados da Paraguay.
    ///
    /// <para>Embora todos os campos possam ser consultados, mesmo para certificados de outras ICPs, recomenda-se
    /// verificar a validade do certificado e se o certificado realmente pertence à ICP-Paraguay com as classes
    /// (<see cref="PKCertificateValidator"/> e <see cref="PKCertificateValidationResult"/>).</para>
    /// </summary>
    public partial class ParaguayCertificateFields
    {
        /// <summary>
        /// Tipo do titular do certificado de assinatura digital (PF ou PJ)
        /// </summary>
        public enum PersonCertificateTypes
        {
            /// <summary>
            /// Tipo desconhecido
            /// </summary>
            Unknown,

            /// <summary>
            /// Pessoa física
            /// </summary>
            PersonaFisica,

            /// <summary>
            /// Pessoa jurídica
            /// </summary>
            PersonaJuridica,

            /// <summary>
            /// Chave de aplicação
            /// </summary>
            Aplicacion,
        }

        /// <summary>
        /// Tipos de certificado de assinatura digital da ICP-Paraguay
        /// </summary>
        public enum CertificateTypes
        {
            /// <summary>
            /// Tipo desconhecido
            /// </summary>
            Unknown,

            /// <summary>
            /// Pessoa física, 1 ano
            /// </summary>
            F1,

            /// <summary>
            /// Pessoa física, 2 anos
            /// </summary>
            F2,

            /// <summary>
            /// Pessoa jurídica, 1 ano
            /// </summary>
            C1,

            /// <summary>
            /// Pessoa jurídica, 2 anos
            /// </summary>
            C2,

            /// <summary>
            /// Pessoa física, 3 anos
            /// </summary>
            F3,

            /// <summary>
            /// Pessoa jurídica, 3 anos
            /// </summary>
            C3
        }

        #region Private members

        private readonly PKCertificate certificate;

        private LazyLoadedValue<PersonCertificateTypes> personType;
        private LazyLoadedValue<CertificateTypes> certType;
        private LazyLoadedValue<string> responsable;
        private LazyLoadedValue<string> ruc;
        private LazyLoadedValue<string> firstDocumentId;
        private LazyLoadedValue<string> secondDocumentId;
        private LazyLoadedValue<string> thirdDocumentId;
        private Name certDirectoryName;

        #endregion Private members

        /// <summary>
        /// Instancia um novo objeto identificador de certificado da Paraguay.
        /// </summary>
        /// <param name="certificate">certificado</param>
        public ParaguayCertificateFields(PKCertificate certificate)
        {
            this.certificate = certificate;
        }

        #region Private certificate parsing methods

        /// <summary>
        /// Order matters: an exact match on O wins over a substring match on OU, and Unknown is
        /// returned only when both fail.
        /// </summary>
        private PersonCertificateTypes getPersonType()
        {
            // if there is no organization at all, return unknown
            if (certificate.SubjectName.Organization == null && certificate.SubjectName.OrganizationUnit == null)
            {
                return PersonCertificateTypes.Unknown;
            }

            // Parsing PersonCertificateTypes from content
            var myDic = new Dictionary<string, PersonCertificateTypes>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var value in Enum.GetValues(typeof(PersonCertificateTypes)))
            {
                myDic.Add(value.ToString(), (PersonCertificateTypes) value);
            }

            // manual mapping for C N="Certificado de Aplicacion" OU="Certificado de Agente Automatizado" certificates
            myDic.Add("AGENTE-AUTOMATIZADO",PersonCertificateTypes.Aplicacion);

            // first try exact match in Organization (largely used for pessoas físicas)
            if (certificate.SubjectName.Organization != null)
            {
                var organization = canonicalize(certificate.SubjectName.Organization);

                PersonCertificateTypes output;
                if (myDic.TryGetValue(organization, out output))
                {
                    return output;
                }
            }

            // next, try matching some substring from OU
            var organizationUnit = canonicalize(certificate.SubjectName.OrganizationUnit);
            // The first key found as a substring wins. The enum names come before the manual key,
            // and "Unknown" is a key too, so an OU that contains that word maps to Unknown.
            foreach (var s in myDic.Keys)
            {
                if (
                    organizationUnit.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase)
                    >= 0)
                {
                    return myDic[s];
                }
            }
            return PersonCertificateTypes.Unknown;
        }

        private CertificateTypes getCertType()
        {
            // if there is no OU, return unknown
            if (certificate.SubjectName.OrganizationUnit == null)
            {
                return CertificateTypes.Unknown;
            }

            var ou = canonicalize(certificate.SubjectName.OrganizationUnit);
            if (String.IsNullOrEmpty(ou))
            {
                return CertificateTypes.Unknown;
            }

            // The enum order decides the first match. Unknown produces "Unknown-20", which would
            // be tested as well.
            foreach (var value in Enum.GetValues(typeof(CertificateTypes)))
            {
                // need to avoid false match for "c1", since it is prefix for c1, c2 and c3
                var searchString = value.ToString().ToLower().FirstOrDefault() == 'f'
                    ? string.Format("{0}-", value)
                    : string.Format("{0}-20", value);
                if (ou.IndexOf(searchString, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return (CertificateTypes) value;
                }
            }
            return CertificateTypes.Unknown;
        }

        private string getResponsable()
        {
            // For a legal person, the responsible party is the CN in the SubjectAltName directory
            // name, not the subject CN; null is returned when that name is absent.
            if (PersonCertificateType == PersonCertificateTypes.PersonaJuridica)
            {
                Name directoryName;
                if (tryGetDirectoryName(out directoryName))
                {
                    return directoryName.CommonName;
                }
                return null;
            }
            return certificate.SubjectName.CommonName;
        }

        private string getRuc()
        {
            // first try to parse the RUC number from the SubjectDN
            string ruc;
            if (tryGetRuc(certificate.SubjectName, out ruc))
            {
                return ruc;
            }

            Name name;
            // if not found, then try the SubjectAltName
            if (PersonCertificateType == PersonCertificateTypes.PersonaFisica
                && tryGetDirectoryName(out name)
                && tryGetRuc(name, out ruc))
            {
                return ruc;
            }

            return null;
        }

        private string canonicalize(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value ?? string.Empty;
            }
            // Keeps only Unicode letters, digits and '/'. For example, "RUC 1234567-8" becomes
            // "RUC12345678".
            return Regex.Replace(value, @"[^\p{L}\p{N}/]+", string.Empty); // remove everything but letters, numbers and slashes from string
        }

        private bool matchSequentialDigits(string str, int digitCount, out string match)
        {
            match = null;
            // Anchored at both ends, so the whole string must be exactly digitCount digits.
            string pattern = @"^[0-9]{" + digitCount.ToString() + @"}$"; // match digitCount sequential digits from beginning to end
            var regex = Regex.Match(str, pattern);
            if (regex.Success)
            {
                match = regex.Groups[0].Value;
                return true;
            }
            return false;
        }

        private bool tryGetDirectoryName(out Name directoryName)
        {
            // The directory name found is cached; a failed lookup is not cached and is tried again
            // on every call.
            if (certDirectoryName != null)
            {
                directoryName = certDirectoryName;
                return true;
            }

            directoryName = null;

            X509Extension extension;
            if (certificate.Extensions.TryGet(Oids.X509ExtensionSubjectAlternativeName, out extension))
            {
                try
                {
                    // Decoding errors are swallowed and reported as not found, so a malformed
                    // extension does not break the other fields.
                    var generalName = GeneralNames.Decode(extension.ValueEncoded)
                        .FirstOrDefault(g => g.Choice == GeneralName.Choices.DirectoryName);
                    if (generalName != null)
                    {
                        var name = generalName.Value as Name;
                        if (name != null)
                        {
                            // found Directory name
                            certDirectoryName = name;
                            directoryName = certDirectoryName;
                            return true;
                        }
                    }
                }
                catch
                {
                    // ignore exceptions
                }
            }

            return false;
        }

        private bool tryGetRuc(Name directoryName, out string ruc)
        {
            ruc = null;

            if (directoryName?.SerialNumber == null)
            {
                return false;
            }

            var ser = canonicalize(directoryName.SerialNumber);

            if (String.IsNullOrEmpty(ser))
            {
                return false;
            }

            // The prefix check ignores case, but the Replace below removes only lowercase "ruc",
            // so "RUC12345678" keeps its prefix and fails the digit match.
            if (!ser.ToLower().StartsWith("ruc"))
            {
                return false;
            }

            // remove prefix "ruc"
            ser = ser.Replace("ruc", string.Empty);

            // match a 9-digit RUC CI
            if (matchSequentialDigits(ser, 9, out ruc))
            {
                return true;
            }

            // match an 8-digit RUC CI
            if (matchSequentialDigits(ser, 8, out ruc))
            {
                return true;
            }

            // bail out
            return false;
        }

        private string getCommonDocumentId(string prefix)
        {
            // first try to parse the document number from SubjectDN
            string doc;
            if (tryGetDocumentId(certificate.SubjectName, prefix, out doc))
            {
                return doc;
            }
            Name name;

            // if not found, then try the SubjectAltName
            if (PersonCertificateType == PersonCertificateTypes.PersonaJuridica
                && tryGetDirectoryName(out name)
                && tryGetDocumentId(name, prefix, out doc))
            {
                return doc;
            }

            return null;
        }

        private bool tryGetDocumentId(Name directoryName, string prefix, out string documentId)
        {
            documentId = null;

            if (directoryName?.SerialNumber == null)
            {
                return false;
            }

            var ser = canonicalize(directoryName.SerialNumber);

            if (String.IsNullOrEmpty(ser))
            {
                return false;
            }

            // Only the serial number is lowercased, so the prefix must be lowercase to ever match.
            if (!ser.ToLower().StartsWith(prefix))
            {
                return false;
            }

            // return the remainder of the string
            documentId = ser.Substring(prefix.Length);
            return true;
        }

        private string getFirstDocumentId()
        {
            return getCommonDocumentId("<document-prefix-1>");
        }

        private string getSecondDocumentId()
        {
            return getCommonDocumentId("<document-prefix-2>");
        }

        private string getThirdDocumentId()
        {
            return getCommonDocumentId("<document-prefix-3>");
        }

        #endregion Private certificate parsing methods
    }
}
