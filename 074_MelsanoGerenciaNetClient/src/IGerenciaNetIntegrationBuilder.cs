using Melsano.GerenciaNet;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.GerenciaNet.Client;

/// <summary>
/// Interface used for DI
/// </summary>
public interface IGerenciaNetIntegrationBuilder
{
	/// <summary>
	/// The <see cref="IServiceCollection"/> containing all dependencies.
	/// </summary>
	IServiceCollection Services { get; }
}
