/*
 * Two grammatical genders numbered from one, so zero matches neither.
 */
namespace Melsano.Spa.Api
{
    public enum GrammaticalGender
    {
        Feminine = 1,
        Masculine = 2
    }
}
