namespace Melsano.Signer.Site.Services.Csc.Models;

/// <summary>
/// An access token a CSC service issued to this client, with the moment it stops being accepted.
/// </summary>
public record BearerToken(string Token, DateTimeOffset ExpiresOn);
