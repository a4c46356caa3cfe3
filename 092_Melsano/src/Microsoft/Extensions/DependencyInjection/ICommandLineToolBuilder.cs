using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using OpenTelemetry.Logs;
using OpenTelemetry.Metrics;
using OpenTelemetry.Trace;

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Builder exposing the services and commands of a command line tool.
	/// </summary>
	public interface ICommandLineToolBuilder
	{
		/// <summary>
		/// Services registered for the command line tool.
		/// </summary>
		IServiceCollection Services { get; }

		/// <summary>
		/// Manages the tool's commands, each of which exposes RunAsync through ICommand.
		/// </summary>
		CommandManager CommandManager { get; }
	}
}
