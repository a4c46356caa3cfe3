/*
 * Root authorization data: roles plus a grant app identifier. RootRoles reads and writes the same
 * value as Roles and is skipped by Newtonsoft.Json, so the JSON carries the roles only once.
 */
using System.Collections.Generic;

namespace Melsano.Spa.Api.Authorization
{
    public class EngineRootAuthorizationData<TRootRoles>
    {
        public IEnumerable<TRootRoles> Roles { get; set; }
        public string GrantAppId { get; set; }

        /// <summary>
        /// The engine's name for <see cref="Roles"/>.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IEnumerable<TRootRoles> RootRoles { get => Roles; set => Roles = value; }
    }
}
