/*
 * Culture keys pt, en and es at 0 to 2; NotificationLanguage numbers the same languages
 * differently.
 */
namespace Melsano.Signer.Api
{
    public enum ResourceCultures
    {
        pt = 0,
        en = 1,
        es = 2,
    }
}
