/*
 * Each parent name gets a nullable match bool and a nullable float similarity.
 */
namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    public class Filiacao
    {
        public bool? NomeMae { get; set; }
        public float? NomeMaeSimilaridade { get; set; }
        public bool? NomePai { get; set; }
        public float? NomePaiSimilaridade { get; set; }
    }
}
