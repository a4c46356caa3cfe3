/*
 * Closes the engine root authorization data over RootRoles; it adds nothing.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Signer.Api.Authorization
{
    public class RootAuthorizationData : EngineRootAuthorizationData<RootRoles>
    {
    }
}
