using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes mechanism to run regular periodic health checks throughout the application's lifetime.
	/// </summary>
	public interface IHealthMonitor
	{
		/// <summary>
		/// Result of the last health check.
		/// </summary>
		public bool? IsHealthy { get; }

		/// <summary>Starts regular periodic checks.</summary>
		Task InitializeAsync();
	}
}
