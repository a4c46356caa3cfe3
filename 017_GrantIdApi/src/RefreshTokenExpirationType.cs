/*
 * Sliding is 0, so an unset value means sliding expiration.
 */
namespace Grant.Id.Api
{
    public enum RefreshTokenExpirationType
    {
        Sliding,
        Absolute
    }
}
