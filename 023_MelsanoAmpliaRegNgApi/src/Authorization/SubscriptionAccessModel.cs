/*
 * Extends the engine's role-based access model with a contact and a nullable validity flag that
 * may be left unset.
 */
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.Spa.Api.Authorization;

namespace Melsano.AmpliaRegNg.Api.Authorization
{
    public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
    {
        public ContactModel Contact { get; set; }

        public bool? IsValid { get; set; }
    }
}
