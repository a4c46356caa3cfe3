/*
 * Reads identity fields for Security Data certificates, stored as separate certificate extensions
 * keyed by OID and decoded to strings by getExtensionString. Decoded values that are empty or a
 * lone "." are returned as null. The certificate type comes from an exact policy-id lookup in the
 * policies table. It falls back to whether a Ruc or cédula is present. Cédula, passport and
 * surnames are derived from these strings with the same rules as in the Cydetor reader.
 */
using Melsano.Pki.Asn1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.Pki
{
    internal partial class EcuadorSecurityDataFields
    {
        private readonly PKCertificate certificate;

        internal EcuadorSecurityDataFields(PKCertificate certificate)
        {
            this.certificate = certificate;
        }

        /// <summary>
        /// Finer-grained than the other readers' types. Only PersonaNatural and PersonaJuridica map
        /// to the combined certificate type; the other values fall through to the next reader
        /// there.
        /// </summary>
        public enum CertificateTypes
        {
            Unknown = 0,
            PersonaNatural = 1,
            PersonaJuridica = 2,
            RepresentanteLegal = 3,
            MiembroDeEmpresa = 4,
            FuncionarioPublico = 5,
            Ssl = 6,
            PersonaNaturalProfesional = 7
        }

        private static readonly string PolicyPersonaNatural = "1.3.6.1.4.1.37746.2.1.1";
        private static readonly string PolicyPersonaJuridica = "1.3.6.1.4.1.37746.2.2.1";
        private static readonly string PolicyRepresentanteLegal = "1.3.6.1.4.1.37746.2.3.1";
        private static readonly string PolicyMiembroDeEmpresa = "1.3.6.1.4.1.37746.2.4.1";
        private static readonly string PolicyFuncionarioPublico = "1.3.6.1.4.1.37746.2.5.1";
        private static readonly string PolicySsl = "1.3.6.1.4.1.37746.2.6.1";
        private static readonly string PolicyPersonaNaturalProfesional = "1.3.6.1.4.1.37746.2.7.1";
        private static readonly string PolicyPersonaNatural2 = "";
        private static readonly string PolicyPersonaJuridica2 = "";
        private static readonly string PolicyRepresentanteLegal2 = "";
        private static readonly string PolicyMiembroDeEmpresa2 = "";
        private static readonly string PolicyFuncionarioPublico2 = "";
        private static readonly string PolicySsl2 = "";
        private static readonly string PolicyPersonaNaturalProfesional2 = "";
        private static readonly string CedulaDeIdentidadOid = "1.3.6.1.4.1.37746.3.1.1.1";
        private static readonly string ApellidosOid = "1.3.6.1.4.1.37746.3.1.1.2";
        private static readonly string SegundoApellidoOid = "";
        private static readonly string CargoOid = "1.3.6.1.4.1.37746.3.1.8";
        private static readonly string DireccionOid = "1.3.6.1.4.1.37746.3.1.9";
        private static readonly string CiudadOid = "1.3.6.1.4.1.37746.3.1.10";
        private static readonly string PaisOid = "1.3.6.1.4.1.37746.3.1.11";
        private static readonly string TelefonoOid = "1.3.6.1.4.1.37746.3.1.12.1";
        private static readonly string NombresOid = "1.3.6.1.4.1.37746.3.1.3.1";
        private static readonly string RucOid = "1.3.6.1.4.1.37746.3.2";
        private static readonly string RazonSocialOid = "1.3.6.1.4.1.37746.3.1.13";
        private static readonly string RupOid = "1.3.6.1.4.1.37746.3.1.14";

        /// <summary>
        /// getCertificateType looks policy ids up here by exact key with TryGetValue, not by
        /// prefix.
        /// </summary>
        private static Dictionary<string, CertificateTypes> policies = new Dictionary<string, CertificateTypes>
        {
            [PolicyPersonaNatural] = CertificateTypes.PersonaNatural,
            [PolicyPersonaJuridica] = CertificateTypes.PersonaJuridica,
            [PolicyRepresentanteLegal] = CertificateTypes.RepresentanteLegal,
            [PolicyMiembroDeEmpresa] = CertificateTypes.MiembroDeEmpresa,
            [PolicyFuncionarioPublico] = CertificateTypes.FuncionarioPublico,
            [PolicySsl] = CertificateTypes.Ssl,
            [PolicyPersonaNaturalProfesional] = CertificateTypes.PersonaNaturalProfesional,
            [PolicyPersonaNatural2] = CertificateTypes.PersonaNatural,
            [PolicyPersonaJuridica2] = CertificateTypes.PersonaJuridica,
            [PolicyRepresentanteLegal2] = CertificateTypes.RepresentanteLegal,
            [PolicyMiembroDeEmpresa2] = CertificateTypes.MiembroDeEmpresa,
            [PolicyFuncionarioPublico2] = CertificateTypes.FuncionarioPublico,
            [PolicySsl2] = CertificateTypes.Ssl,
            [PolicyPersonaNaturalProfesional2] = CertificateTypes.PersonaNaturalProfesional
        };

        /// <summary>
        /// Returns the trimmed value only when it is exactly ten digits, e.g. "0123456789"; any
        /// other format gives null.
        /// </summary>
        private string getCedulaDeIdentidad()
        {
            var value = this.getExtensionString(CedulaDeIdentidadOid)?.Trim();
            if (String.IsNullOrEmpty(value) || !this.validateCedulaLength(value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Reads the same extension as the cédula and returns it untrimmed, only when it is
        /// non-empty and not exactly ten digits, e.g. "AB123456".
        /// </summary>
        private string getPasaporte()
        {
            var value = this.getExtensionString(CedulaDeIdentidadOid);
            if (String.IsNullOrEmpty(value) || this.validateCedulaLength(value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Joins the surname and second-surname values with one space, skipping absent ones. With
        /// neither present, it returns the empty string, which the combined reader treats as
        /// missing.
        /// </summary>
        private string getApellidos()
        {
            var apellidos = new List<string>();
            try
            {
                var apellidosValue = this.getExtensionString(ApellidosOid);
                if (!String.IsNullOrEmpty(apellidosValue))
                {
                    apellidos.Add(apellidosValue);
                }
            }
            catch { }
            try
            {
                var apellidosTrabajoValue = this.getExtensionString(SegundoApellidoOid);
                if (!String.IsNullOrEmpty(apellidosTrabajoValue))
                {
                    apellidos.Add(apellidosTrabajoValue);
                }
            }
            catch { }
            return String.Join(" ", apellidos);
        }

        /// <summary>
        /// Classification is by the first listed policy id found in the policies table, with a
        /// fallback on identifiers when none is found.
        /// </summary>
        private CertificateTypes getCertificateType()
        {
            var foundType = CertificateTypes.Unknown;
            var policies = this.certificate.Extensions.GetCertificatePolicies();

            // FirstOrDefault is used only for its side effect. TryGetValue writes foundType for
            // each policy tried, resetting it to Unknown on a miss. Iteration stops at the first
            // id found in the table. Example: an unlisted id followed by the RepresentanteLegal
            // policy id leaves foundType as RepresentanteLegal.
            policies.FirstOrDefault(p => EcuadorSecurityDataFields.policies.TryGetValue(p.PolicyId, out foundType));

            // The fallback applies only when no policy matched. A non-empty Ruc gives
            // PersonaJuridica, else a non-empty cédula gives PersonaNatural, so Ruc takes
            // precedence.
            if (foundType == CertificateTypes.Unknown && !String.IsNullOrEmpty(this.Ruc))
            {
                foundType = CertificateTypes.PersonaJuridica;
            }
            if (foundType == CertificateTypes.Unknown && !String.IsNullOrEmpty(this.CedulaDeIdentidad))
            {
                foundType = CertificateTypes.PersonaNatural;
            }
            return foundType;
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

        private string getExtensionString(string asnOid)
        {
            byte[] extension = null;
            if (!tryGetEncodedExtension(asnOid, out extension))
            {
                return null;
            }
            try
            {
                var decoded = Asn1Util.DecodeString(extension);
                // A decoded "." or empty string counts as absent. Returning null lets the combined
                // reader move on to the next issuer's value instead of returning a placeholder.
                return !string.IsNullOrEmpty(decoded) && decoded != "." ? decoded : null;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A whole-string match of exactly ten digits; it decides between the cédula and passport
        /// readings of the same extension.
        /// </summary>
        private bool validateCedulaLength(string value)
        {
            return Regex.IsMatch(value, @"^(\d){10}$");
        }

        private string getTelefono()
        {
            return this.getExtensionString(TelefonoOid);
        }

        private string getCargo()
        {
            return this.getExtensionString(CargoOid);
        }

        private string getDireccion()
        {
            return this.getExtensionString(DireccionOid);
        }

        private string getCiudad()
        {
            return this.getExtensionString(CiudadOid);
        }

        private string getPais()
        {
            return this.getExtensionString(PaisOid);
        }

        private string getNombres()
        {
            return this.getExtensionString(NombresOid);
        }

        private string getRuc()
        {
            return this.getExtensionString(RucOid);
        }

        private string getRazonSocial()
        {
            return this.getExtensionString(RazonSocialOid);
        }

        private string getRup()
        {
            return this.getExtensionString(RupOid);
        }
    }
}
