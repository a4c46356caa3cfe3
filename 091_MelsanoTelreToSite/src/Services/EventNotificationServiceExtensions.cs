namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Provides convenience methods for emitting and waiting on events.
/// </summary>
public static class EventNotificationServiceExtensions
{
    #region Signature

    /// <summary>
    /// Emits an event indicating that the given signature has been completed.
    /// </summary>
    /// <param name="s">The event notification service to emit the event.</param>
    /// <param name="signatureId">The ID of the signature to emit the event for.</param>
    /// <returns>A task representing the asynchronous operation of emitting the event.</returns>
    public static Task EmitSignatureCompletedAsync(this IEventNotificationService s, Guid signatureId)
        => s.EmitAsync(getSignatureCompletedEvent(signatureId));

    /// <summary>
    /// Waits until the signature with the given ID has been completed.
    /// </summary>
    /// <param name="s">The event notification service to wait on.</param>
    /// <param name="signatureId">The ID of the signature to wait for.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public static Task WhenSignatureCompletedAsync(this IEventNotificationService s, Guid signatureId, CancellationToken ct = default)
        => s.WhenAsync(getSignatureCompletedEvent(signatureId), ct);

    /// <summary>
    /// Gets the name of the "signature completed" event for the specified signature ID.
    /// </summary>
    /// <param name="signatureId">The ID of the signature.</param>
    /// <returns>The name of the event.</returns>
    private static string getSignatureCompletedEvent(Guid signatureId) => $"SignatureCompleted:{signatureId}";

    #endregion


    #region Signature session

    /// <summary>
    /// Emits an event indicating that a signature session has been completed. <br/>
    /// Note, by "session completed" we mean a signature started through <c>SignatureStart</c>.
    /// </summary>
    /// <param name="s">The event notification service to use for emitting the event.</param>
    /// <param name="sessionId">The ID of the session that has been completed.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public static Task EmitSignatureSessionCompletedAsync(this IEventNotificationService s, Guid sessionId)
        => s.EmitAsync(getSignatureSessionCompletedEvent(sessionId));

    /// <summary>
    /// Waits until the signing session with the specified ID has completed. <br/>
    /// Note, by "session completed" we mean a signature started through <c>SignatureStart</c>.
    /// </summary>
    /// <param name="s">The event notification service to wait on.</param>
    /// <param name="sessionId">The ID of the signing session to wait for.</param>
    /// <returns>A task that represents the asynchronous operation of waiting for the session to complete.</returns>
    public static Task WhenSignatureSessionCompletedAsync(this IEventNotificationService s, Guid sessionId, CancellationToken ct = default)
        => s.WhenAsync(getSignatureSessionCompletedEvent(sessionId), ct);

    /// <summary>
    /// The event name is built from the session id passed in and must match the one used by
    /// EmitSignatureSessionCompletedAsync, since both go through this method.
    /// </summary>
    private static string getSignatureSessionCompletedEvent(Guid documentId) => $"SignatureSessionCompleted:{documentId}";

    #endregion
}
