/*
 * Fixes the engine root authorization data to RootRoles, adding no members.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.TelreTo.Api.Authorization
{
    public class RootAuthorizationData : EngineRootAuthorizationData<RootRoles>
    {
        
    }
}
