/*
 * Actions that can be taken on a registration agent, numbered 1 to 7.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum RegistrationAgentActionTypes
    {
        Enable = 1,
        Disable = 2,
        Suspend = 3,
        Approve = 4,
        Cancel = 5,
        ApproveRegulation = 6,
        // Members the site (006) uses.
        Edit = 7,
    }
}
