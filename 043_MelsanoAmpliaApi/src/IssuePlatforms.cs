/*
 * Two issue platforms; PC is 0 and therefore the default.
 */
namespace Melsano.Amplia.Api
{
    public enum IssuePlatforms
    {
        PC = 0,
        Mobile = 1
    }
}
