namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Result of attempting to reuse an existing CSC session. The caller must check <see cref="Outcome"/>
/// before using <see cref="Data"/>: <see cref="CloudSignatureSessionReuseOutcomes.Reused"/> means the
/// session token and certificate are valid (no re-authorization needed),
/// <see cref="CloudSignatureSessionReuseOutcomes.NotFound"/> means a fresh flow is required, and
/// <see cref="CloudSignatureSessionReuseOutcomes.Expired"/> means the stored session has expired while
/// it was still within the reuse window and the authentication modal must be shown again.
/// </summary>
public class CloudSignatureSessionReuse
{
    /// <summary>
    /// Outcome of the reuse attempt.
    /// </summary>
    public CloudSignatureSessionReuseOutcomes Outcome { get; private set; }

    /// <summary>
    /// Session data, only populated when <see cref="Outcome"/> is <see cref="CloudSignatureSessionReuseOutcomes.Reused"/>.
    /// </summary>
    public CloudSignatureSessionData Data { get; private set; }

    /// <summary>
    /// True when <see cref="Outcome"/> is <see cref="CloudSignatureSessionReuseOutcomes.Reused"/>.
    /// </summary>
    public bool Succeeded => Outcome == CloudSignatureSessionReuseOutcomes.Reused;

    /// <summary>
    /// Creates a successful result carrying the session data.
    /// </summary>
    public static CloudSignatureSessionReuse Reused( CloudSignatureSessionData data )
    {
        // This is the only factory that sets Data, so read Data only after Succeeded or Outcome
        // confirms Reused.
        return new CloudSignatureSessionReuse { Outcome = CloudSignatureSessionReuseOutcomes.Reused, Data = data };
    }

    /// <summary>
    /// Creates a failed result meaning there was no usable stored session.
    /// </summary>
    public static CloudSignatureSessionReuse NotFound()
    {
        // Data stays null here. Succeeded is false for both NotFound and Expired, so callers that
        // must tell them apart check Outcome.
        return new CloudSignatureSessionReuse { Outcome = CloudSignatureSessionReuseOutcomes.NotFound };
    }

    /// <summary>
    /// Creates a failed result meaning there was an expired stored session (still within the reuse window,
    /// so the user must re-authorize).
    /// </summary>
    public static CloudSignatureSessionReuse Expired()
    {
        // This is kept apart from NotFound so the caller shows the authentication modal again
        // instead of starting a fresh flow.
        return new CloudSignatureSessionReuse { Outcome = CloudSignatureSessionReuseOutcomes.Expired };
    }
}
