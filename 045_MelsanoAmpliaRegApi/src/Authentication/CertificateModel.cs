using System;
using Melsano.Amplia.Api.Certificates;

namespace Melsano.AmpliaReg.Api.Authentication
{
    /// <summary>
    /// Thumbprint holds raw bytes, 20 for a SHA-1 hash, which Json.NET writes as Base64. The
    /// validity start and end are non-nullable, so both always carry a value.
    /// </summary>
    public class CertificateModel
    {
        /// <summary>
        /// Hash que representa o Thumbprint do SHA-1
        /// </summary>
        public byte[] Thumbprint { get; set; }

        /// <summary>
        /// Endereço de email da entidade que possui este certificado
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Subejct Name do certificado
        /// </summary>
        public string SubjectName { get; set; }

        /// <summary>
        /// Issuer Name do certificado
        /// </summary>
        public string IssuerName { get; set; }

        /// <summary>
        /// Data de inicio de validade do certificado
        /// </summary>
        public DateTimeOffset ValidityStart { get; set; }

        /// <summary>
        /// Data de fim de validade do certifcado
        /// </summary>
        public DateTimeOffset ValidityEnd { get; set; }

        /// <summary>
        /// Informações específicas de certificados emitidos pela PKI Brasil
        /// </summary>
        public PkiBrazilCertificateFieldsModel PkiBrazil { get; set; }
    }
}
