/*
 * Per-action flags that tell the client which agent actions are allowed: enable, disable, suspend,
 * approve, cancel and update.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class RegistrationAgentPermissions
    {
        public bool Enable { get; set; }

        public bool Disable { get; set; }

        public bool Suspend { get; set; }

        public bool Approve { get; set; }

        public bool Cancel { get; set; }

        public bool Update { get; set; }
    }
}
