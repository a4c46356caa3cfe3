/*
 * Tiers users by monthly 3D liveness count: one, or two or more.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecLiveness3dMonthlyUserTransactionTiers
    {
        OneLiveness3dPerMonth = 1,
        TwoOrMoreLiveness3dPerMonth = 2
    }
}
