using Melsano.Spa.Engine.Commands;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Linq;

namespace Microsoft.Extensions.DependencyInjection;

public static class CommandLineToolServiceCollectionExtensions
{
    /// <summary>
    /// Adds the <see cref="CommandManager"/> to the specified <see cref="IServiceCollection" />.
    /// </summary>
    /// <param name="services">The specified <see cref="IServiceCollection" /> where command line tool services are added to</param>
    /// <returns>An <see cref="ICommandLineToolBuilder"/> for adding command line tools to the command line tool <paramref name="services"/>.</returns>
    public static ICommandLineToolBuilder AddCommandLineTool(this IServiceCollection  services)
    {
        if (services == null)
            throw new ArgumentNullException(nameof(services));

        // Reuses a CommandManager instance already in the collection, so calling this more than
        // once shares one manager and its commands.
        var commandManager = getServiceFromCollection<CommandManager>(services) ?? new CommandManager();

        services.TryAddSingleton(commandManager);

        var commands = new CommandLineToolBuilder(services, commandManager);

        // TryAdd keeps the help command from being added again when this method runs more than
        // once.
        commands.TryAddCommand<HelpCommand>();

        return commands;
    }

    static T? getServiceFromCollection<T>(IServiceCollection services) =>
        (T?)services.LastOrDefault(d => d.ServiceType == typeof(T))?.ImplementationInstance;
}
