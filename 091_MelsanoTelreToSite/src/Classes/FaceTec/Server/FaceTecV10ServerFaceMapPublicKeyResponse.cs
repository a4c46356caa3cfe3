/*
 * Carries a FaceMap public key as raw bytes.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecV10ServerFaceMapPublicKeyResponse
    {
        public byte[] FaceMapPublicKey { get; set; }
    }
}
