using Melsano.Abstractions;

namespace Melsano.Commons.EmailSender.MailKit;

/// <summary>
/// The monitor's delays: the system's timer (Task.Delay), unless the host registered its own IDelayProvider.
/// </summary>
internal class SystemDelayProvider : IDelayProvider
{
    public Task Delay(TimeSpan delay, CancellationToken cancellationToken = default) => Task.Delay(delay, cancellationToken);
}
