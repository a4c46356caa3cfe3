using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Commons.SmsSender;

/// <summary>
/// Interface for providers
/// </summary>
public interface ISmsSenderProvider : IDisposable
{
    /// <summary>
    /// Provider to use
    /// </summary>
    public string Type { get; }

    /// <summary>
    /// Indicates if the provider can send messages
    /// </summary>
    public bool CanSendMessages { get; }

    /// <summary>
    /// Indicates if the provider can send tokens
    /// </summary>
    public bool CanSendTokens { get; }

    /// <summary>
    /// Check if the provider can send to that number
    /// </summary>
    /// <param name="number">Number to check</param>
    public bool CanSendTo(string number);

    /// <summary>
    /// Send message. Its recommended that do not throw exceptions
    /// </summary>
    public Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken);

    /// <summary>
    /// Send Token (SMS with one time password). Its recommended that do not throw exceptions
    /// </summary>
    public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken);
}
