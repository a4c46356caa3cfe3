using Melsano.Signer.Api.Certificates;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TermsOfUse
{

    /// <summary>
    /// Starts a certificate signature of a terms version. Required on an int has no effect, so
    /// VersionId 0 still passes validation.
    /// </summary>
    public class TermsOfUseStartSignatureRequest
    {

        /// <summary>
        /// Id da versão do termo
        /// </summary>
        [Required]
        public int VersionId { get; set; }

        /// <summary>
        /// Certificado do participante utilizado na assinatura
        /// </summary>
        [Required]
        public byte[] Certificate { get; set; }

    }

    /// <summary>
    /// Signs a terms version through a TSP, using the consent code and state. VersionId is not
    /// marked as required.
    /// </summary>
    public class TermsOfUseTspSignatureRequest
    {

        /// <summary>
        /// Código de autorização do cidadão obtido na página de consentimento de uso de seus dados junto a TSP
        /// </summary>
        [Required]
        public string Code { get; set; }

        /// <summary>
        /// Parâmetro "state" obtido através do método de "parâmetros de connexão"
        /// </summary>
        [Required]
        public string State { get; set; }

        /// <summary>
        ///  Id da versão do termo
        /// </summary>
        public int VersionId { get; set; }

    }

}
