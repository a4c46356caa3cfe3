/*
 * Carries the outcome of checking gateway credentials: Valid sets IsValid and the account key,
 * while Invalid leaves IsValid false and carries an error code, message and optional HTTP status.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services.Payments.Settings;

public class CredentialValidationResult
{
    /// <summary>
    /// Init accessors are private, so only the two factories set these.
    /// </summary>
    public bool IsValid { get; private init; }
    public string? AccountKey { get; private init; }
    public ErrorCodes? ErrorCode { get; private init; }
    public string? ErrorMessage { get; private init; }
    public int? HttpStatus { get; private init; }

    public static CredentialValidationResult Valid(string accountKey) =>
        new() { IsValid = true, AccountKey = accountKey };

    public static CredentialValidationResult Invalid(
        ErrorCodes errorCode, string errorMessage, int? httpStatus = null) =>
        new()
        {
            ErrorCode = errorCode,
            ErrorMessage = errorMessage,
            HttpStatus = httpStatus
        };
}
