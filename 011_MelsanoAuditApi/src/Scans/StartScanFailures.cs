/*
 * Reasons that starting a scan can fail, numbered from 1 so that zero names none of them.
 */
using Melsano.DataAnnotations;

namespace Melsano.Audit.Api.Scans
{
    public enum StartScanFailures
    {
        WrongKey = 1,
        AppOutdated = 2,
        OrganizationNotFound = 3,
        InventoryNotFound = 4,
        InvalidCertificate = 5,
    }
}
