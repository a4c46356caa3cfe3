/*
 * Pairs a service collection with a command manager so commands can be registered in a chain; each
 * extension forwards the command type and the collection to the manager and returns the same
 * builder.
 */
using Melsano.Spa.Engine.Commands;

namespace Microsoft.Extensions.DependencyInjection;

internal class CommandLineToolBuilder : ICommandLineToolBuilder
{
    public IServiceCollection Services { get; }
    public CommandManager CommandManager { get; }

    public CommandLineToolBuilder(IServiceCollection services, CommandManager commandManager)
    {
        Services = services;
        CommandManager = commandManager;
    }
}

public static class CommandLineToolBuilderExtensions
{
    public static ICommandLineToolBuilder AddCommand<TCommand>(this ICommandLineToolBuilder builder) where TCommand : class, ICommand
    {
        builder.CommandManager.AddCommand<TCommand>(builder.Services);

        return builder;
    }

    /// <summary>
    /// Differs from AddCommand only in which manager method it calls.
    /// </summary>
    public static ICommandLineToolBuilder TryAddCommand<TCommand>(this ICommandLineToolBuilder builder) where TCommand : class, ICommand
    {
        builder.CommandManager.TryAddCommand<TCommand>(builder.Services);

        return builder;
    }
}
