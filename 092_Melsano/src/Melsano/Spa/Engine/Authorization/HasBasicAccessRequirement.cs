/*
 * Authorization requirement that carries no data, so only its type identifies it.
 */
using Microsoft.AspNetCore.Authorization;

namespace Melsano.Spa.Engine.Authorization; 

public class HasBasicAccessRequirement : IAuthorizationRequirement {}
