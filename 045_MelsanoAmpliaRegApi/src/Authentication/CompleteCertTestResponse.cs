/*
 * Returns the tested certificate's details together with the validation results for it.
 */
namespace Melsano.AmpliaReg.Api.Authentication
{
    public class CompleteCertTestResponse
    {
        public CertificateModel Certificate { get; set; }

        public ValidationResultsModel ValidationResults { get; set; }
    }

}
