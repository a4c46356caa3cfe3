/*
 * Subscription scopes pinned to 0 through 2; ServicePlace is the default.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SubscriptionTypes
    {
        ServicePlace = 0,
        RegistrationAuthority = 1,
        CertificationAuthority = 2
    }
}
