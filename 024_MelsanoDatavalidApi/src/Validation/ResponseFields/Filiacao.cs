namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    /// <summary>
    /// Each parent has an exact-match flag and a similarity from 0 to 1. A pair stays null when
    /// that parent was not checked.
    /// </summary>
    public class Filiacao
    {
        /// <summary>
        /// NomeMae
        /// </summary>
        public bool? NomeMae { get; set; }
        /// <summary>
        /// NomeMaeSimilaridade
        /// </summary>
        public float? NomeMaeSimilaridade { get; set; }
        /// <summary>
        /// NomePai
        /// </summary>
        public bool? NomePai { get; set; }
        /// <summary>
        /// NomePaiSimilaridade
        /// </summary>
        public float? NomePaiSimilaridade { get; set; }
    }
}
