/*
 * Starts at 1, so the default value 0 is neither Lock nor Unlock.
 */
namespace Grant.Id.Api
{
    public enum LockoutAction
    {
        Lock = 1,
        Unlock = 2
    }
}
