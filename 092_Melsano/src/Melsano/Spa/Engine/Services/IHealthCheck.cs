using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{

	/// <summary>
	/// Health checks must implement this interface to be auto discovered as a health check.
	/// </summary>
	public interface IHealthCheck
	{
		/// <summary>Unique name of the health check.</summary>
		string Name { get; }

		/// <summary>
		/// Checks the health of the system asynchronously.
		/// </summary>
		/// <param name="ct">Cancels the health check when triggered.</param>
		Task CheckHealthAsync(HealthCheckContext context, CancellationToken ct);
	}
}
