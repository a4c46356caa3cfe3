/*
 * Reports whether agreement signing completed and holds the ValidationResultsModel behind that
 * outcome.
 */
using Melsano.AmpliaReg.Api.Authentication;

namespace Melsano.AmpliaReg.Api.AgreementSignature
{
    public class CompleteAgreementSignatureResponse
    {
        public bool Success { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
    }
}
