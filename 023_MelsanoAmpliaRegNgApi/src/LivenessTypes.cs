using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Starts at 1, so the default value 0 names no liveness type.
    /// </summary>
    public enum LivenessTypes
    {
        [Code("FT")]
        FaceTec = 1,
        [Code("FTWD")]
        FaceTecWithDocument = 2,
        [Code("FF")]
        FortFace = 3,
    }
}
