namespace Melsano.Spa.Api
{
    public enum UserDiscoveryPolicies
    {
        /// <summary>
        /// None is 1, so 0 matches no policy.
        /// </summary>
        None = 1,

        RestrictSubscription,

        // The engine's names: users of any subscription can be found, or only those of the request's subscription.
        AnySubscription = None,
        SameSubscription = RestrictSubscription,
    }
}
