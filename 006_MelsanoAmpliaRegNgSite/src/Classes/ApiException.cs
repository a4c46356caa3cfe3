using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Exception with standard API error code
/// </summary>
public class ApiException : ApiException<ErrorCodes>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public ApiException(ErrorCodes errorCode, string errorMessage, object details = null, Exception innerException = null) : base(errorCode, errorMessage, details, innerException)
    {
    }
}

/// <summary>
/// Exception raised when client sends a CSR with key size different than expected
/// </summary>
public class BadCsrSizeApiException : ApiException
{
    /// <summary>
    /// Expected key size, in bits
    /// </summary>
    public int ExpectedSize { get; }

    /// <summary>
    /// Actual key size, in bits
    /// </summary>
    public int ActualSize { get; }

    /// <summary>
    /// <inheritdoc cref="ApiException.ApiException"/>
    /// </summary>
    public BadCsrSizeApiException(int expectedSize, int actualSize) : base(
        ErrorCodes.BadCsrSize, $"Bad CSR key size (expected {expectedSize} bits, received {actualSize} bits)")
    {
        // The sizes are also kept as properties so ToModel can report them apart from the message
        // text.
        this.ExpectedSize = expectedSize;
        this.ActualSize = actualSize;
    }

    /// <summary>
    /// Convert this exception to an API model
    /// </summary>
    public BadKeySizeInfo ToModel()
    {
        // Gives clients structured expected and actual sizes, for example 2048 expected and 4096
        // received.
        return new BadKeySizeInfo
        {
            ExpectedSize = this.ExpectedSize, ActualSize = this.ActualSize
        };
    }
}
