namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Answers requests under /api that no endpoint took, so they do not fall through to the SPA.
/// </summary>
public interface IApiCatchallMiddleware : IMiddleware
{
}

/// <summary>
/// Runs after authentication: resolves the requesting agent and the request's subscription.
/// </summary>
public interface IPostAuthenticationMiddleware : IMiddleware
{
}
