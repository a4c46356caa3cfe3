/*
 * Providers of face identity verification, numbered from 1, each with a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceIdentityVerificationProviders
    {
        [Code("DTVLD")]
        Datavalid = 1,
        [Code("FORTF")]
        FortFace = 2,
    }
}
