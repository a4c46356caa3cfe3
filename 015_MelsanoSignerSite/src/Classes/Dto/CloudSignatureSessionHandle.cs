namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Returned to the client when a cloud signature session is kept: the session id and the key
/// (Base64) it must send back to reuse the session, and when the session ends.
/// </summary>
public class CloudSignatureSessionHandle
{
    public string SessionId { get; set; }
    public string Key { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
}
