using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Signature;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TermsOfUse
{
    /// <summary>
    /// Signs a terms version with an HSM certificate, which is unlocked with a PIN.
    /// </summary>
    public class TermsOfUseHsmSignatureRequest
    {

        /// <summary>
        /// Id da versão do termo
        /// </summary>
        public int VersionId { get; set; }

        /// <summary>
        /// Identificador do certificado do participante utilizado na assinatura
        /// </summary>
        public Guid CertificateId { get; set; }

        /// <summary>
        /// Código PIN da HSM
        /// </summary>
        public string HsmPin { get; set; }

        /// <summary>
        /// Evidence gathered on the client at signing time.
        /// </summary>
        public SignatureEvidencesFromClientModel Evidences { get; set; }

    }

}
