/*
 * Disponivel is a plain bool that is false when unset; Digitais holds one result per Digital.
 */
using System.Collections.Generic;

namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    public class BiometriaDigital
    {
        public bool Disponivel { get; set; }
        public List<Digital> Digitais { get; set; }
    }
}
