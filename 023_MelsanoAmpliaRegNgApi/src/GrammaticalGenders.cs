using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api 
{
    /// <summary>
    /// Only this member is numbered 0, so default(GrammaticalGenders) is Indeterminate with code
    /// "I".
    /// </summary>
    public enum GrammaticalGenders
    {
        [Code("I")]
        Indeterminate = 0,

        [Code("M")] Male = 1,
        [Code("F")] Female = 2,
        [Code("N")] Neutral = 3
    }
}
