/*
 * Form-bound token request. Each of client_id, client_secret and code must be present and
 * non-empty for model validation to pass; a field not sent starts as an empty string.
 */
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Models;

public sealed class GetTokenRequest
{
    [Required, MinLength(1)] [FromForm(Name = "client_id")]
    public string ClientId { get; init; } = string.Empty;

    [Required, MinLength(1)] [FromForm(Name = "client_secret")]
    public string ClientSecret { get; init; } = string.Empty;

    [Required, MinLength(1)] [FromForm(Name = "code")]
    public string Code { get; init; } = string.Empty;
}
