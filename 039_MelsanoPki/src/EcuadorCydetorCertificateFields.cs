/*
 * Reads identity fields for Cydetor certificates, where each field is a separate certificate
 * extension identified by its own OID. getExtensionString fetches the encoded extension value
 * through tryGetEncodedExtension and decodes it with Asn1Util.DecodeString. A missing extension or
 * a decoding exception becomes null. The small field getters are one-line calls to it. The
 * certificate type is decided from two exact policy OIDs, falling back to which identifiers the
 * certificate carries.
 */
using Melsano.Pki.Asn1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.Pki
{
    internal partial class EcuadorCydetorCertificateFields
    {
        private readonly PKCertificate certificate;

        internal EcuadorCydetorCertificateFields(PKCertificate certificate)
        {
            this.certificate = certificate;
        }

        public enum CertificateTypes
        {
            Unknown = 0,
            PersonaNatural = 1,
            PersonaJuridica = 2
        }

        private static readonly string PolicyPersonaNatural = "1.3.6.1.4.1.37947.3.1.1";
        private static readonly string PolicyPersonaJuridica = "1.3.6.1.4.1.37947.3.1.2";
        /// <summary>
        /// This one extension holds either a cédula or a passport number, and getCedulaDeIdentidad
        /// and getPasaporte split it by format.
        /// </summary>
        private static readonly string CedulaDeIdentidadOid = "1.3.6.1.4.1.37947.3.3.1.1";
        private static readonly string RucOid = "1.3.6.1.4.1.37947.3.3.2";
        private static readonly string RupOid = "";
        private static readonly string NombresOid = "1.3.6.1.4.1.37947.3.3.3.1";
        private static readonly string NombresCompletosOid = "";
        private static readonly string ApellidosOid = "1.3.6.1.4.1.37947.3.3.3.2";
        private static readonly string SegundoApellidoOid = "";
        private static readonly string CargoOid = "1.3.6.1.4.1.37947.3.3.8";
        private static readonly string DireccionOid = "1.3.6.1.4.1.37947.3.3.9";
        private static readonly string CiudadOid = "1.3.6.1.4.1.37947.3.3.10";
        private static readonly string PaisOid = "1.3.6.1.4.1.37947.3.3.11";
        private static readonly string TelefonoOid = "1.3.6.1.4.1.37947.3.3.12.1";
        private static readonly string TelefonoTrabajoOid = "1.3.6.1.4.1.37947.3.3.12.2";
        private static readonly string RazonSocialOid = "1.3.6.1.4.1.37947.3.3.13";

        /// <summary>
        /// Returns the trimmed value only when it is exactly ten digits, e.g. "0123456789"; null,
        /// empty and any other format give null.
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
        /// Reads the same extension as the cédula and returns it only when it is non-empty and not
        /// exactly ten digits. For example, "AB123456" is returned as a passport, while
        /// "0123456789" gives null here. The value is returned untrimmed.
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
        /// Joins the surname and second-surname extensions with one space, e.g. "PEREZ" and "LOPEZ"
        /// give "PEREZ LOPEZ". When neither is present, the result is the empty string rather than
        /// null.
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
        /// The PersonaJuridica policy is checked first, so a certificate listing both policies is
        /// classed PersonaJuridica. Policy ids must match exactly, not by prefix.
        /// </summary>
        private CertificateTypes getCertificateType()
        {
            var policies = this.certificate.Extensions.GetCertificatePolicies();
            if (policies.Any(p => p.PolicyId == PolicyPersonaJuridica))
            {
                return CertificateTypes.PersonaJuridica;
            }
            else if (policies.Any(p => p.PolicyId == PolicyPersonaNatural))
            {
                return CertificateTypes.PersonaNatural;
            }
            // Without a recognised policy, a non-empty Ruc gives PersonaJuridica, else a non-empty
            // cédula gives PersonaNatural, else Unknown; Ruc wins when both are present.
            var unknown = CertificateTypes.Unknown;
            if (unknown == CertificateTypes.Unknown && !String.IsNullOrEmpty(this.Ruc))
            {
                unknown = CertificateTypes.PersonaJuridica;
            }
            if (unknown == CertificateTypes.Unknown && !String.IsNullOrEmpty(this.CedulaDeIdentidad))
            {
                unknown = CertificateTypes.PersonaNatural;
            }
            return unknown;
        }

        /// <summary>
        /// Returns true with the extension's encoded value bytes when the OID is present, and false
        /// with a null array otherwise.
        /// </summary>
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
                // A decoding exception is swallowed and the method returns null, so a malformed
                // extension looks the same as an absent one.
                return Asn1Util.DecodeString(extension);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A whole-string match of exactly ten digits; it is the only test separating a cédula
        /// value from a passport value.
        /// </summary>
        private bool validateCedulaLength(string value)
        {
            return Regex.IsMatch(value, @"^(\d){10}$");
        }

        private string getTelefono()
        {
            return this.getExtensionString(TelefonoOid);
        }

        private string getTelefonoTrabajo()
        {
            return this.getExtensionString(TelefonoTrabajoOid);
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

        private string getRazonSocial()
        {
            return this.getExtensionString(RazonSocialOid);
        }

        private string getRuc()
        {
            return this.getExtensionString(RucOid);
        }

        private string getRup()
        {
            return this.getExtensionString(RupOid);
        }

        private string getNombresCompletos()
        {
            return this.getExtensionString(NombresCompletosOid);
        }
    }
}
