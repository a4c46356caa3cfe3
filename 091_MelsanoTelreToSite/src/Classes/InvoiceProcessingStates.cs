/*
 * Invoice processing states with Codes; Pending is zero, the unset default.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum InvoiceProcessingStates
    {
        [Code("PNDNG")] 
        Pending = 0,
        [Code("CMPLT")] 
        Complete = 1
    }
}
