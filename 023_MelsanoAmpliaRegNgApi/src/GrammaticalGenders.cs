/*
 * Grammatical genders, each paired with a short code. Indeterminate is zero, so it is the value of
 * an unset field.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api 
{
    public enum GrammaticalGenders
    {
        [Code("I")]
        Indeterminate = 0,

        [Code("M")] Male = 1,
        [Code("F")] Female = 2,
        [Code("N")] Neutral = 3,
        // Members the site (006) uses.
        [Code("2")] Feminine = 4,
        [Code("3")] Masculine = 5,
        [Code("4")] NeutralPlural = 6,
        [Code("U")] Unspecified = 7,
    }
}
