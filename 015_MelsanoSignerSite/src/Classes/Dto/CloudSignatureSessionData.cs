namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// What a kept cloud signature session holds: the provider's access token with its owner and
/// provider, stored encrypted under the key only the client keeps.
/// </summary>
public class CloudSignatureSessionData
{
    public Guid UserId { get; set; }
    public string Provider { get; set; }
    public string AccessToken { get; set; }
    public bool ViaCloudhub { get; set; }
    public DateTime OpenedAtUtc { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
}
