/*
 * Carries a liveness result: an optional ViolationCode, a string, an optional Probabilidade and an
 * optional float score.
 */
namespace Melsano.SerproClient.Api.Result
{
    public class FaceLivenessResult
    {
        public ViolationCode? CodigoRetorno { get;  set; }
        public string Vivacidade { get; set; }
        /// <summary>
        /// Unlike its neighbours this bool is not nullable, so it reads false when unset.
        /// </summary>
        public bool Disponivel { get; set; }
        public Probabilidade? Probabilidade { get; set; }
        public float? Similaridade { get; set; }
    }
}
