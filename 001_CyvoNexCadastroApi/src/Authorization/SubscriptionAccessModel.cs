/*
 * Describes a user's access to a subscription using Roles. It adds the same optional position,
 * optional appointment date and active flag that AuthorizationData carries.
 */
using Melsano.Spa.Api.Authorization;
using System;

namespace CyvoNex.Cadastro.Api.Authorization
{
    public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
    {
        public CargosCartorio? Cargo { get; set; }
        public DateTimeOffset? DataNomeacao { get; set; }
        public bool Ativo { get; set; }
    }
}
