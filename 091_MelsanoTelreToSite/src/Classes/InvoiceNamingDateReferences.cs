/*
 * Which period date an invoice name refers to; StartDate is zero, the default.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum InvoiceNamingDateReferences
    {
        StartDate = 0,
        EndDate = 1
    }
}
