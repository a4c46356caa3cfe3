/*
 * Selects synchronous or asynchronous execution; only the asynchronous option can carry a
 * cancellation token, and Sync has the default token.
 */
namespace Melsano.TelreTo.Site;

internal readonly struct RunOption {

  public static readonly RunOption Sync = new(isAsync:false);

  public static RunOption Async(CancellationToken cancellationToken = default) {
    return new RunOption(isAsync:true, cancellationToken);
  }

  private RunOption(bool isAsync, CancellationToken cancellationToken = default) {
    IsAsync           = isAsync;
    CancellationToken = cancellationToken;
  }

  public bool               IsAsync           { get; }
  public CancellationToken  CancellationToken { get; }

}
