using System;

namespace Melsano.Commons.SmsSender;

/// <summary>
/// The gateway refused the destination number; the gateway's own error is the inner exception.
/// </summary>
public class SmsBadNumberException : Exception
{
    public string Number { get; }

    public SmsBadNumberException(string number, Exception innerException)
        : base($"The SMS gateway refused the number {number}", innerException)
    {
        Number = number;
    }
}
