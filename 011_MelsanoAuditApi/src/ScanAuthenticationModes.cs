/*
 * Ways a scanner can authenticate; InventoryKey is zero and so is the default value.
 */
using Melsano.DataAnnotations;

namespace Melsano.Audit.Api
{
    public enum ScanAuthenticationModes
    {
        InventoryKey = 0,
        WorkstationCertificate = 1
    }
}
