/*
 * Request body for an electronic signature of a terms-of-use version: the version id plus
 * signature evidences supplied by the client.
 */
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Signature;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TermsOfUse
{
    public class TermsOfUseElectronicSignatureRequest
    {

        /// <summary>
        /// Id da versão do termo
        /// </summary>
        public int VersionId { get; set; }

        public SignatureEvidencesFromClientModel Evidences { get; set; }

    }

}
