/*
 * Nullable CanRevoke lets the response leave revocability unset rather than false.
 */
namespace Melsano.AmpliaReg.Api
{
    public class CertificateStatusReponse
    {
        public bool? CanRevoke { get; set; }
    }
}
