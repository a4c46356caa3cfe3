/*
 * Request to update a registration agent: the shared agent fields plus required contact data, in
 * place of the user contact used at creation.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Contact = Melsano.AmpliaRegNg.Api.Contact;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class UpdateRegistrationAgentRequest : BaseRegistrationAgentRequest
    {
        [DataAnnotations.Required]
        public Contact.ContactData Contact { get; set; }
    }
}
