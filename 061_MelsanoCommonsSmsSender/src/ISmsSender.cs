using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Commons.SmsSender;

/// <summary>
/// A configured SMS service (the default one or a named one) with its provider.
/// </summary>
public interface ISmsSender : IDisposable
{
    string Name { get; }
    bool CanSendMessages { get; }
    bool CanSendTokens { get; }
    bool CanSendTo(string number);
    Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken = default);
    Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken = default);
}

public static class SmsSenderExtensions
{
    public static Task<SmsSendResult> SendAsync(this ISmsSender sender, string to, string message, CancellationToken cancellationToken = default)
        => sender.SendMessageAsync(new SmsMessage(to, message), cancellationToken);
}
