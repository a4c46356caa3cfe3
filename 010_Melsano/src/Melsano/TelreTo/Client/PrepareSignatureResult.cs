/*
 * Turns a successful signature-preparation response into the to-sign value, the state and the
 * signer's certificate. Construction fails for an unsuccessful response.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Client;
using System;
using PrepareSignatureResponse = Melsano.TelreTo.Api.Signature.PrepareSignatureResponse;

namespace Melsano.TelreTo.Client
{
    public class PrepareSignatureResult : ToSignHashAndState
    {
        /// <summary>
        /// This property is kept only for backward compatibility and is always <code>true</code>.
        /// </summary>
        [Obsolete("This property is kept only for backward compatibility and is always `true`")]
        public bool SupportsPreview => true;

        /// <summary>
        /// The <code>CertificateRef</code> object for the requested certificate.
        /// </summary>
        public PKCertificate Certificate { get; }

        /// <summary>
        /// getRequiredToSign runs while the base-constructor arguments are evaluated, so the
        /// success check happens before the base class receives anything.
        /// </summary>
        internal PrepareSignatureResult(PrepareSignatureResponse response)
            : base(toSign: getRequiredToSign(response), state: response.State)
        {
            Certificate = new PKCertificate(response.Certificate);
        }

        private static SignatureParametersModel getRequiredToSign(PrepareSignatureResponse response) {
            // Throwing ArgumentException here means a result object can never be created for a
            // failed preparation.
            if (!response.Success)
            {
                throw new ArgumentException("The signature preparation must be successful", nameof(response));
            }
            return response.ToSign;
        }
    }
}
