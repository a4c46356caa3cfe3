using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Paraguay holder gender types
    /// </summary>
    public enum ParaguayGenderTypes
    {
        /// <summary>
        /// Male
        /// </summary>
        [Code("M")]
        Male = 1,

        /// <summary>
        /// Female
        /// </summary>
        [Code("F")]
        Female = 2,
        // Members the site (006) uses.
        [Code("2")] Feminine = 3,
        [Code("3")] Masculine = 4,
    }
}
