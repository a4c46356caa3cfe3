/*
 * Carries the service collection so extension methods can chain more registrations onto the
 * GerenciaNet setup.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.GerenciaNet.Client;

internal class GerenciaNetIntegrationBuilder : IGerenciaNetIntegrationBuilder
{
	public IServiceCollection Services { get; }

	public GerenciaNetIntegrationBuilder(IServiceCollection services)
	{
		Services = services;
	}
}
