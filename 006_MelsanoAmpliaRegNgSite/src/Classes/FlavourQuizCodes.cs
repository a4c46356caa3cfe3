/*
 * Defines an enum with two quiz codes, explicitly numbered 1 and 2.
 */
namespace Melsano.AmpliaRegNg.Site.Classes
{
    public enum FlavourQuizCodes
    {
        FirstCpfDigits = 1,
        LastCpfDigits = 2
    }
}
