/*
 * Notification languages numbered 1 to 3, each with a two-letter Code.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum NotificationLanguage
    {
        [Code("PT")]
        Pt = 1,

        [Code("ES")]
        Es = 2,

        [Code("EN")]
        En = 3
    }
}
