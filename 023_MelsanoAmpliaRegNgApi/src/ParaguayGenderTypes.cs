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
        Female = 2
    }
}
