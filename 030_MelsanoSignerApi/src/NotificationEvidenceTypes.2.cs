/*
 * Evidence kinds with implicit values by position: Pixel 0, Image 1, Link 2.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum NotificationEvidenceTypes
    {
        [Code("PIX")] Pixel,
        [Code("IMG")] Image,
        [Code("LNK")] Link
    }
}
