namespace Melsano.Spa.Engine;

/// <summary>
/// An error the API reports to its caller with a code of the site's error code enum (HTTP 422).
/// </summary>
[Serializable]
public class ApiException<TErrorCodes> : Exception
{
    public TErrorCodes ErrorCode { get; }
    public string ErrorMessage { get; }
    public object? Details { get; }

    public ApiException(TErrorCodes errorCode, string errorMessage, object? details = null, Exception? innerException = null)
        : base($"{errorCode}: {errorMessage}", innerException)
    {
        ErrorCode = errorCode;
        ErrorMessage = errorMessage;
        Details = details;
    }
}
