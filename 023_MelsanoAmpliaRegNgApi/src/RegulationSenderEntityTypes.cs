/*
 * Regulation sender entity kinds, ITI (1) and RFB (2), each coded with its own name.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum RegulationSenderEntityTypes
    {
        [Code("ITI")]
        ITI = 1,

        [Code("RFB")]
        RFB = 2
    }
}
