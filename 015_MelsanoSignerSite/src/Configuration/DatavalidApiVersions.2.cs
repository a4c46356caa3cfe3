/*
 * Datavalid API versions v2 and v3; v2 is 0 and so the default.
 */
namespace Melsano.Signer.Site.Configuration
{
    public enum DatavalidApiVersions
    {
        v2,
        v3
    }
}
