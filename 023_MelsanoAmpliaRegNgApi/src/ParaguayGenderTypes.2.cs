/*
 * Gender values with single-letter Code strings: Male is 1 and Female is 2.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum ParaguayGenderTypes
    {
        [Melsano.DataAnnotations.Code("M")]
        Male = 1,
        [Melsano.DataAnnotations.Code("F")]
        Female
    }
}
