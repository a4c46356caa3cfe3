/*
 * Liveness check kinds with Codes; Passive (PASS) and Passive3d (PA) are separate values, not
 * aliases.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum LivenessTypes
    {
        [Code("FT")]
        FaceTec = 1,
        [Code("FTWD")]
        FaceTecWithDocument = 2,
        [Code("FF")]
        FortFace = 3,
        // Members the site (006) uses.
        [Code("DISA")] Disabled = 4,
        [Code("MF")] MoveForward = 5,
        [Code("PASS")] Passive = 6,
        [Code("PA")] Passive3d = 7,
    }
}
