namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Grammatical genders
    /// </summary>
    public enum GrammaticalGenders
    {
        /// <summary>
        /// Code: I
        /// </summary>
        [DataAnnotations.Code("I")]
        Indeterminate = 0,
        /// <summary>
        /// Code: M
        /// </summary>
        [DataAnnotations.Code("M")]
        Male = 1,
        /// <summary>
        /// Code: F
        /// </summary>
        [DataAnnotations.Code("F")]
        Female = 2,
        /// <summary>
        /// Code: N
        /// </summary>
        [DataAnnotations.Code("N")]
        Neutral = 3,
    }
}
