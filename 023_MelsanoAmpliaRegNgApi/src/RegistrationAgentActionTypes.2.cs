/*
 * Actions on a registration agent, valued 1 (Enable) through 5 (Cancel).
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum RegistrationAgentActionTypes
    {
        Enable = 1,
        Disable,
        Suspend,
        Approve,
        Cancel,
    }
}
