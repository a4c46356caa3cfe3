/*
 * ReUse is 0, so an unset value means ReUse.
 */
namespace Grant.Id.Api
{
    public enum RefreshTokenUsageType
    {
        ReUse,
        OneTimeOnly
    }
}
