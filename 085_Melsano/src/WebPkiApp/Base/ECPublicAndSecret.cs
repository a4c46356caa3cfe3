/*
 * Pairs the 64-byte ephemeral public X then Y with the hashed shared secret.
 */
namespace Melsano.WebPkiApp.Base
{
    public class ECPublicAndSecret
    {
        public byte[] EncodedXY { get; set; }

        public byte[] Secret { get; set; }
    }
}
