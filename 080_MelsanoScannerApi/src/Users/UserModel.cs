/*
 * Shared user model bound to these access and root role types, plus an optional Cpf.
 */
using Melsano.Scanner.Api.Authorization;
using Melsano.Spa.Api.Users;

namespace Melsano.Scanner.Api.Users;

public class UserModel : EngineUserModel<SubscriptionAccessModel,RootRoles>
{
    public string? Cpf {get;set;}
}
