/*
 * Liveness check variants numbered one to three; zero names none.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum LivenessTypes
    {
        FaceTec = 1,
        FaceTecWithDocument = 2,
        FortFace = 3
    }
}
