/*
 * Agent model with an added SocialName for display.
 */
using Melsano.Spa.Api.Agents;

namespace Melsano.Signer.Api.Users
{
    public class AgentDisplayModel : AgentModel
    {
        public string SocialName { get; set; }
    }
}
