/*
 * Nonce, certificate and signature bytes for a certificate test; StartCertTestResponse supplies a
 * Nonce of the same type.
 */
using System.Runtime.Serialization.Formatters;

namespace Melsano.AmpliaReg.Api.Authentication
{
    public class CompleteCertTestRequest
    {
        /// <summary>
        /// Protegido por CSRF
        /// </summary>
        public byte[] Nonce { get; set; }

        public byte[] Certificate { get; set; }

        public byte[] Signature { get; set; }
    }
}
