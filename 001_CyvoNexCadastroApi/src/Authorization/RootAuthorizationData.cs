/*
 * Binds the engine's root authorization data to the RootRoles enum and adds no members.
 */
namespace CyvoNex.Cadastro.Api.Authorization
{
    public class RootAuthorizationData : Melsano.Spa.Api.Authorization.EngineRootAuthorizationData<RootRoles>
    {
    }
}
