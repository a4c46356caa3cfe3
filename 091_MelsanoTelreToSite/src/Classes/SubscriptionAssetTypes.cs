/*
 * Kinds of subscription asset: a light logo and a dark logo.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum SubscriptionAssetTypes
    {
        LightLogo = 1,
        DarkLogo = 2,
    }
}
