/*
 * Carries the GeneratedPuk returned after a PIN or PUK change.
 */
namespace Melsano.Psc.Api.ManagedCertificates
{
    public class ChangeCertificatePinPukModel
    {
        public string GeneratedPuk { get; set; }
    }
}
