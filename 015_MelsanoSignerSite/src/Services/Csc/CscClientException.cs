/*
 * Wraps a CSC error body in an exception. CheckContent treats a response body as an error when it
 * deserializes with a non-zero error code or a non-empty description, and throws. If
 * deserialization raises JsonSerializationException, CheckContent logs it, redacting the content
 * unless sensitive logging is on, and returns normally.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services.Csc;

public class CscClientException(ErrorResponse errorResponse, Exception? innerException = null) : Exception($"CSC Error {errorResponse.Error}: {errorResponse.ErrorDescription}", innerException)
{
    /// <summary>
    /// The integer code is cast directly, so a value with no named CscErrorCodes member is still
    /// kept as a number.
    /// </summary>
    public CscErrorCodes ErrorCode { get; set; } = (CscErrorCodes)errorResponse.Error;
    public ErrorResponse ErrorResponse { get; set; } = errorResponse;

    public static void CheckContent(string stringContent, ILogger logger, bool enableSensitiveDataLogging)
    {
        try
        {
            if (JsonConvert.DeserializeObject<ErrorResponse>(stringContent) is {} errorResponse &&
                (errorResponse.Error != 0 || !string.IsNullOrEmpty(errorResponse.ErrorDescription)))
            {
                throw new CscClientException(errorResponse);
            }
        }
        catch (JsonSerializationException ex)
        {
            logger.LogDebug(ex, "Failed to serialize string content:\n{stringContent}", enableSensitiveDataLogging ? stringContent : "REDACTED");
        }
    }
}
