/*
 * Names the ApiKey scheme and its default header, and declares a validator that maps a key string
 * to a nullable Guid.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using System.Text.Encodings.Web;

namespace Melsano.Spa.Engine.Authentication;

public static class ApiKeyAuthenticationConstants
{
    public const string Scheme = "ApiKey";
    public const string DefaultHeaderName = "X-Api-Key";
}

public interface IApiKeyValidator
{
    Task<Guid?> ValidateAsync(string apiKey);
}
