/*
 * Enumerates the two agent kinds, with explicit values: User is 1 and Application is 2.
 */
namespace Melsano.BStamper.Api
{
    public enum AgentTypes
    {
        User = 1,
        Application = 2
    }
}
