/*
 * Training formats: Presential is 1 and Online is 2, each with a code.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum TrainingType
    {
        [Melsano.DataAnnotations.Code("PRESENTIAL")]
        Presential = 1,
        [Melsano.DataAnnotations.Code("Online")]
        Online
    }
}
