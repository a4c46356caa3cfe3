/*
 * Requests an electronic signature on the terms-of-use version given by VersionId, together with
 * client evidences.
 */
using Melsano.Signer.Api.Signature;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TermsOfUse
{
    public class TermsOfUseElectronicSignatureRequest
    {
        public int VersionId { get; set; }
        public SignatureEvidencesFromClientModel Evidences { get; set; }
    }
}
