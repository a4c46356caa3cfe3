/*
 * Confirmation signatures start result: the session State plus the dossier and agreement files to
 * sign.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartConfirmationSignaturesResponse
    {
        public string State { get; set; }
        public FileToSign DossierToSign { get; set; }
        public FileToSign AgreementToSign { get; set; }
    }
}
