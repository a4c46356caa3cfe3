using System;

namespace Melsano.FaceTec.Client;

public class FaceTecApiException : Exception
{
    /// <summary>
    /// Raised by this assembly and by exceptions derived from it (the site's FaceTec processing
    /// error); callers just catch it.
    /// </summary>
    protected internal FaceTecApiException(string message) : base(message) {}
    protected internal FaceTecApiException(string message, Exception innerException) : base(message, innerException) {}
}
