/*
 * Value choosing synchronous or asynchronous execution; only Async carries a cancellation token.
 */
using System.Threading;

namespace Melsano.AmpliaRegNg.Site;

internal readonly struct RunOption
{
    public static readonly RunOption Sync = new(isAsync: false);
    public static RunOption Async(CancellationToken cancellationToken = default) => new(isAsync: true, cancellationToken);

    /// <summary>
    /// Private, so named values come from Sync or Async, though default(RunOption) still equals
    /// Sync in content.
    /// </summary>
    private RunOption(bool isAsync, CancellationToken cancellationToken = default)
    {
        IsAsync = isAsync;
        CancellationToken = cancellationToken;
    }

    public bool IsAsync { get; }
    public CancellationToken CancellationToken { get; }
}
