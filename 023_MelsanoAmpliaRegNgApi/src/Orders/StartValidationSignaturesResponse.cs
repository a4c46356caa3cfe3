/*
 * Validation signatures start result: the session State plus the agreement and dossier files to
 * sign.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartValidationSignaturesResponse
    {
        public string State { get; set; }
        public FileToSign AgreementToSign { get; set; }
        public FileToSign DossierToSign { get; set; }
    }
}
