/*
 * Two sender entities whose codes equal their member names, valued 1 and 2.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum RegulationSenderEntityTypes
    {
        [Melsano.DataAnnotations.Code("ITI")]
        ITI = 1,
        [Melsano.DataAnnotations.Code("RFB")]
        RFB
    }
}
