/*
 * When to mark PDFs, coded N, M and A; zero is not a member.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum PdfMarkingPolicies
    {
        [Code("N")] 
        Never = 1,
        [Code("M")] 
        WhenPossible = 2,
        [Code("A")] 
        Always = 3
    }
}
