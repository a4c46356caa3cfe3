/*
 * Immutable flag pair telling an operation whether to run asynchronously and which cancellation
 * token to honour. Sync carries no token, and default(RunOption) behaves the same as Sync.
 */
using System.Threading;

namespace Melsano.Pki.Util
{
	internal readonly struct RunOption
	{
		public static readonly RunOption Sync = new RunOption(false);

		public static RunOption Async(CancellationToken cancellationToken = default(CancellationToken))
		{
			return new RunOption(true, cancellationToken);
		}

		private readonly bool async;
		private readonly CancellationToken cancellationToken;

		private RunOption(bool async, CancellationToken cancellationToken = default(CancellationToken))
		{
			this.async = async;
			this.cancellationToken = cancellationToken;
		}

		public bool IsAsync => async;
		public CancellationToken CancellationToken => cancellationToken;
	}
}
