/*
 * Root-level roles numbered from 1, used by the root authorization and user models.
 */
namespace Melsano.Audit.Api
{
    public enum RootRoles
    {
        Owner = 1,
        Contributor = 2,
        Reader = 3
    }
}
