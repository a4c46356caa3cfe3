using System;

namespace Melsano.FaceTec.Client;

public class FaceTecApiException : Exception
{
    /// <summary>
    /// Internal constructors mean only this assembly raises it; callers just catch it.
    /// </summary>
    internal FaceTecApiException(string message) : base(message) {}
    internal FaceTecApiException(string message, Exception innerException) : base(message, innerException) {}
}
