namespace Melsano.Spa.Api.Invites
{
    /// <summary>
    /// EmailDisabled is 1 and InternalServerError is 0, so an unset reason reads as a server error.
    /// </summary>
    public enum InviteSendFailResons
    {
        InternalServerError,
        EmailDisabled,

        // The engine's names for the same reasons.
        EmailSendingDisabled = EmailDisabled,
        ErrorSendingEmail = InternalServerError,
    }
}
