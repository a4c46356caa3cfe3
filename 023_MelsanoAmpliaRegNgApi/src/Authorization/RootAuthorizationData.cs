/*
 * Binds the engine root authorization data to the RootRoles type.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.AmpliaRegNg.Api.Authorization
{
    public class RootAuthorizationData : EngineRootAuthorizationData<RootRoles>
    {
    }
}
