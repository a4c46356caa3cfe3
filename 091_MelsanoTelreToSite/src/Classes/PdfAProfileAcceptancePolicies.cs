/*
 * Which PDF/A profiles are accepted: any, or a strict default set.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum PdfAProfileAcceptancePolicies
    {
        Any = 1,
        StrictDefault = 2,
    }
}
