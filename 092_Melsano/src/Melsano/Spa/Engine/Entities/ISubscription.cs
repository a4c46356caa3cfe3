namespace Melsano.Spa.Engine.Entities
{
	/// <summary>
	/// Represents a subscription registered in the <b>TAgent Master Table</b>.
	/// </summary>
	/// <remarks>Note this doesn't inherit IAgent.</remarks>
	public interface ISubscription
	{
		/// <summary>Unique name of the subscription, also serves as a lookup key.</summary>
		string Name { get; }

		/// <summary>Case insensitive, formatted version of <see cref="Name"/>.</summary>
		string NormalizedName { get; }

		/// <summary>Unique non-changeable lookup alias, not really used.</summary>
		string Alias { get; }
	}
}
