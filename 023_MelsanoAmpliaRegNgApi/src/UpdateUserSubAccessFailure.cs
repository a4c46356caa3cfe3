/*
 * User access update failures pinned to explicit values 0 through 3; HasRoleConflict is the
 * default.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum UpdateUserSubAccessFailure
    {
        HasRoleConflict = 0,
        CannotRemoveLastCoordinator = 1,
        CannotHaveMultipleCoordinators = 2,
        // Members the site (006) uses.
        UserWithoutClearance = 3,
    }
}
