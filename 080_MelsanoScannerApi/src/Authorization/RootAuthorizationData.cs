/*
 * Binds the shared root authorization data type to the RootRoles enum and adds no members.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Scanner.Api.Authorization;

public class RootAuthorizationData : EngineRootAuthorizationData<RootRoles>
{
}
