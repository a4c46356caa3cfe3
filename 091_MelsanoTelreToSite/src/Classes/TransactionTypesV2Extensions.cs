/*
 * True only for the FaceTec liveness monthly-user type itself and for FaceTec3d3dLiveness.
 */
using Melsano.TelreTo.Api;
namespace Melsano.TelreTo.Site.Classes;

public static class TransactionTypesV2Extensions
{
    public static bool ConsumesFaceTecLiveness3dMonthlyUser(this TransactionTypesV2 type) {
        return type is TransactionTypesV2.FaceTecLiveness3dMonthlyUser or TransactionTypesV2.FaceTec3d3dLiveness;
    }
}
