/*
 * Reads identity fields for Consejo de la Judicatura certificates from otherName entries of the
 * subject alternative name extension, each keyed by its own OID. The constructor decodes the SAN
 * once and keeps the resulting GeneralNames. Each field getter then looks up one otherName through
 * getSanString and getNameString. It returns null whenever the SAN, the entry or a string value is
 * missing. The certificate type comes instead from certificate policy identifiers, matched by
 * prefix against the policies table.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.Pki
{
    internal partial class EcuadorConsejoJudicaturaCertificateFields
    {
        private readonly PKCertificate certificate;
        /// <summary>
        /// Stays null when the certificate has no SAN extension or decoding it throws, and
        /// getSanString checks for that before any lookup.
        /// </summary>
        private GeneralNames subjectAltName;

        internal EcuadorConsejoJudicaturaCertificateFields(PKCertificate certificate)
        {
            // The whole constructor body is guarded, so a failing lookup or decode leaves
            // subjectAltName null and every SAN-based field returns null instead of construction
            // failing.
            try
            {
                this.certificate = certificate;

                X509Extension subjectAlternativeNameExtension;
                if (certificate.Extensions.TryGet(Oids.X509ExtensionSubjectAlternativeName, out subjectAlternativeNameExtension))
                {
                    this.subjectAltName = GeneralNames.Decode(subjectAlternativeNameExtension.ValueEncoded);
                }
            }
            catch { }
        }


        public enum CertificateTypes
        {
            Unknown = 0,
            PersonaNatural = 1,
            PersonaJuridica = 2
        }

        private static readonly string PolicyPersonaNatural = "1.3.6.1.4.1.43745.1.1.2.1";
        private static readonly string CedulaDeIdentidadOid = "1.3.6.1.4.1.43745.1.4.1.2";
        private static readonly string ApellidosOid = "1.3.6.1.4.1.43745.1.4.1.3";
        private static readonly string NombreCompletoOid = "1.3.6.1.4.1.43745.1.4.1.1";
        private static readonly string FuncionJudicialOid = "1.3.6.1.4.1.43745.1.4.1.4";
        private static readonly string PaisOid = "1.3.6.1.4.1.43745.1.4.1.5";

        private static readonly string PolicyPersonaJuridica = "1.3.6.1.4.1.43745.1.1.27.2";
        private static readonly string PolicyPersonaJuridica2 = "1.3.6.1.4.1.43745.1.1.27.2.1";
        private static readonly string CiudadOid = "1.3.6.1.4.1.43745.1.4.27.85";

        /// <summary>
        /// Keys are treated as policy OID prefixes by getCertificateType. The two PersonaJuridica
        /// keys overlap, one extending the other, so a policy id under the longer key also starts
        /// with the shorter one; both give PersonaJuridica.
        /// </summary>
        private static Dictionary<string, CertificateTypes> policies = new Dictionary<string, CertificateTypes>
        {
            [PolicyPersonaNatural] = CertificateTypes.PersonaNatural,
            [PolicyPersonaJuridica] = CertificateTypes.PersonaJuridica,
            [PolicyPersonaJuridica2] = CertificateTypes.PersonaJuridica
        };

        /// <summary>
        /// Accepts only a value that is exactly ten digits after trimming. For example, "
        /// 0123456789 " returns "0123456789", while a nine-digit value or one containing letters
        /// returns null.
        /// </summary>
        private string getCedulaDeIdentidad()
        {
            var value = this.getSanString(CedulaDeIdentidadOid)?.Trim();
            if (String.IsNullOrEmpty(value) || !this.validateCedulaLength(value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Joins the surname entry and the entry under FuncionJudicialOid with one space, skipping
        /// absent ones. With neither present, the result is the empty string rather than null.
        /// </summary>
        private string getApellidos()
        {
            var apellidos = new List<string>();
            try
            {
                var apellido1 = this.getSanString(ApellidosOid);
                if (!String.IsNullOrEmpty(apellido1))
                {
                    apellidos.Add(apellido1);
                }
            }
            catch { }
            try
            {
                var apellido2 = this.getSanString(FuncionJudicialOid);
                if (!String.IsNullOrEmpty(apellido2))
                {
                    apellidos.Add(apellido2);
                }
            }
            catch { }
            return String.Join(" ", apellidos);
        }

        /// <summary>
        /// foundType is written inside the lambda. TryGetValue runs only for a policy whose id
        /// starts with some key, and FirstOrDefault stops at that policy, so foundType holds that
        /// key's type. Example: the id "1.3.6.1.4.1.43745.1.1.2.1" starts with the PersonaNatural
        /// key, so PersonaNatural is returned.
        /// </summary>
        private CertificateTypes getCertificateType()
        {
            var foundType = CertificateTypes.Unknown;
            var policies = this.certificate.Extensions.GetCertificatePolicies();
            var policy = policies.FirstOrDefault(p =>
            {
                var matchingPolicy = EcuadorConsejoJudicaturaCertificateFields.policies.Keys
                    .FirstOrDefault(pol => p.PolicyId.StartsWith(pol));

                return !String.IsNullOrEmpty(matchingPolicy) && EcuadorConsejoJudicaturaCertificateFields.policies.TryGetValue(matchingPolicy, out foundType);
            });

            // A null policy means no certificate policy id started with any key, and the type is
            // Unknown.
            return policy == null ? CertificateTypes.Unknown : foundType;
        }

        private bool tryGetEncodedExtension(string oid, out byte[] extension)
        {
            extension = null;
            X509Extension ext;
            if (this.certificate.Extensions.TryGet(oid, out ext))
            {
                extension = ext.ValueEncoded;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any exception raised while searching the SAN for this OID is caught and becomes null,
        /// like a missing entry.
        /// </summary>
        private string getSanString(string oid)
        {
            if (subjectAltName == null)
            {
                return null;
            }

            try
            {
                return getNameString(subjectAltName.FindOtherName(oid));
            }
            catch { }

            return null;
        }

        private string getNameString(OtherName name)
        {
            if (name == null)
            {
                return null;
            }
            // Only ASN.1 string types are read; any other value type under the OID yields null.
            var asnString = name.ValueAsn1 as DerStringBase;
            if (asnString != null)
            {
                return asnString.GetString();
            }

            return null;
        }

        /// <summary>
        /// Requires the whole string to be exactly ten digit characters.
        /// </summary>
        private bool validateCedulaLength(string value)
        {
            return Regex.IsMatch(value, @"^(\d){10}$");
        }

        private string getNombres()
        {
            return this.getSanString(NombreCompletoOid);
        }

        private string getCiudad()
        {
            return this.getSanString(CiudadOid);
        }

        private string getPais()
        {
            return this.getSanString(PaisOid);
        }
    }
}
