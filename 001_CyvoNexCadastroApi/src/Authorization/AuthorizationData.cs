/*
 * Extends the engine's per-subscription authorization data with a notary office position, an
 * active flag and an optional appointment date.
 */
using System;

namespace CyvoNex.Cadastro.Api.Authorization
{
    public class AuthorizationData : Melsano.Spa.Api.Authorization.EngineAuthorizationData<Roles>
    {
        public CargosCartorio? Cargo { get; set; }
        public bool Ativo { get; set; }
        public DateTimeOffset? DataNomeacao { get; set; }
    }
}
