/*
 * Binds the shared engine root authorization data to the RootRoles enum.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Audit.Api.Authorization
{
    public class RootAuthorizationData : EngineRootAuthorizationData<RootRoles>
    {
    }
}
