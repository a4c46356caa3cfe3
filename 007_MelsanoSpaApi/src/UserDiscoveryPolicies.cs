namespace Melsano.Spa.Api
{
    public enum UserDiscoveryPolicies
    {
        /// <summary>
        /// None is 1, so 0 matches no policy.
        /// </summary>
        None = 1,

        RestrictSubscription,
    }
}
