/*
 * Request to create a registration agent: the shared agent fields plus the new agent's user
 * contact, which Required makes mandatory.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Users = Melsano.AmpliaRegNg.Api.Users;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class CreateRegistrationAgentRequest : BaseRegistrationAgentRequest
    {
        [DataAnnotations.Required]
        public Users.UserContactRequest UserContact { get; set; }
    }
}
