/*
 * Disponivel defaults to false; Probabilidade and Similaridade stay null when no comparison result
 * is set.
 */
namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    public class BiometriaFacial
    {
        public bool Disponivel { get; set; }
        public Probabilidade? Probabilidade { get; set; }
        public float? Similaridade { get; set; }
    }
}
