/*
 * Three root roles numbered 0 to 2; Owner is the default.
 */
namespace Melsano.Amplia.Api
{
    public enum RootRoles
    {
        Owner = 0,
        Contributor = 1,
        Reader = 2
    }
}
