namespace Melsano.TelreTo.Site.Classes.FaceTec;

/// <summary>
/// Ambient cancellation deadline for FaceTec calls. A caller scopes the deadline around the
/// work it drives; without a scope the deadline is <see cref="System.Threading.CancellationToken.None"/>.
/// </summary>
public static class FaceTecCallDeadline {
	/// <summary>
	/// AsyncLocal makes the deadline flow with the async call chain, so concurrent requests do not
	/// see each other's tokens.
	/// </summary>
	private static readonly System.Threading.AsyncLocal<System.Threading.CancellationToken> current = new();

	/// <summary>The deadline of the enclosing scope, or <see cref="System.Threading.CancellationToken.None"/>.</summary>
	public static System.Threading.CancellationToken Current => current.Value;

	/// <summary>Scopes the deadline; the previous one is restored on dispose.</summary>
	public static IDisposable Begin(System.Threading.CancellationToken token) {
		// Captures the outer value so nested scopes restore correctly.
		var previous = current.Value;
		current.Value = token;
		return new Scope(previous);
	}

	private sealed class Scope : IDisposable {
		private readonly System.Threading.CancellationToken previous;

		public Scope(System.Threading.CancellationToken previous) => this.previous = previous;

		/// <summary>
		/// Restores the outer deadline; disposing out of order restores whatever this scope
		/// captured, not the innermost value.
		/// </summary>
		public void Dispose() => current.Value = previous;
	}
}
