/*
 * Voter title categories with Code strings, valued 1 to 3, Brazilian first.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum VoterTitleTypes
    {
        [Melsano.DataAnnotations.Code("BR")]
        Brazilian = 1,
        [Melsano.DataAnnotations.Code("NTF")]
        NoTitleForeigner,
        [Melsano.DataAnnotations.Code("NTBRA91")]
        NoTitleBrazilianArt91
    }
}
