/*
 * Notary choices numbered from 1, each tied to a Code string that can differ from its name, as
 * with CORI.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum NotaryTypes
    {
        [Code("TST")]
        Test = 1,

        [Code("DALTALIN")]
        DALTALIN = 2,

        [Code("COR")]
        CORI = 3,

        [Code("PRIVETRA")]
        PRIVETRA = 4
    }
}
