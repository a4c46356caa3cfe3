namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Points to a liveness check only through its signed session id; no result data is held here.
/// </summary>
public class LivenessAuthenticationModel
{
    /// <summary>
    /// Signed session id holding the liveness
    /// </summary>
    public string SessionId { get; set; }
}
