/*
 * Application input: a name marked required, plus ordinary and root authorization data whose role
 * types are chosen by the caller. The constraints require both authorization types to derive from
 * the engine base classes and to have parameterless constructors.
 */
using Melsano.Spa.Api.Authorization;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.Applications
{
    public class ApplicationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        [Required]
        public string Name { get; set; }
        public TAuthorizationData AuthorizationData { get; set; }
        public TRootAuthorizationData RootAuthorizationData { get; set; }
    }
}
