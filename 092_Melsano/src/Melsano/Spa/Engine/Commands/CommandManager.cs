using System.Reflection;
using System.Text.RegularExpressions;
using Melsano.Spa.Engine.Classes;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Melsano.Spa.Engine.Commands;

/// <summary>
/// The commands of the site's command line tool, by name. The first tool argument names the command and
/// the rest are passed to it.
/// </summary>
public class CommandManager
{
    /// <summary>
    /// A registered command.
    /// </summary>
    public record CommandInfo(string Name, string? Description, Type Type);

    private readonly Dictionary<string, CommandInfo> commands = new(StringComparer.OrdinalIgnoreCase);

    public IEnumerable<CommandInfo> Commands => commands.Values.OrderBy(c => c.Name, StringComparer.Ordinal);

    /// <summary>
    /// Adds the command, replacing any command registered before under the same name.
    /// </summary>
    public void AddCommand<TCommand>(IServiceCollection services) where TCommand : class, ICommand
    {
        var info = GetCommandInfo(typeof(TCommand));
        commands[info.Name] = info;
        services.TryAddTransient<TCommand>();
    }

    /// <summary>
    /// Adds the command unless a command of that name is already registered.
    /// </summary>
    public void TryAddCommand<TCommand>(IServiceCollection services) where TCommand : class, ICommand
    {
        if (!commands.ContainsKey(GetCommandInfo(typeof(TCommand)).Name))
        {
            AddCommand<TCommand>(services);
        }
    }

    public bool TryGetCommand(string name, out CommandInfo? command) => commands.TryGetValue(name, out command);

    /// <summary>
    /// Runs the command named by the first argument in a new service scope and returns the process exit code:
    /// 0 on success, 1 on an unknown command or a failure (which is logged).
    /// </summary>
    public async Task<int> RunAsync(IServiceProvider services, IReadOnlyList<string> args)
    {
        var name = args.Count > 0 ? args[0] : "help";
        if (!commands.TryGetValue(name, out var info))
        {
            Console.Error.WriteLine($"Unknown command: {name}");
            if (commands.TryGetValue("help", out var help))
            {
                await runAsync(services, help, new List<string>());
            }
            return 1;
        }
        try
        {
            await runAsync(services, info, args.Skip(1).ToList());
            return 0;
        }
        catch (Exception ex)
        {
            services.GetRequiredService<ILoggerFactory>().CreateLogger<CommandManager>()
                .LogError(EventIds.CommandLineToolError, ex, "Error running command {Command}", info.Name);
            Console.Error.WriteLine($"Command {info.Name} failed: {ex.Message}");
            return 1;
        }
    }

    private static async Task runAsync(IServiceProvider services, CommandInfo info, List<string> args)
    {
        using var scope = services.CreateScope();
        var command = (ICommand)scope.ServiceProvider.GetRequiredService(info.Type);
        await command.RunAsync(args);
    }

    /// <summary>
    /// The name from the [Command] attribute, else the class name without "Command" in kebab case (UpdateDBCommand: update-db).
    /// </summary>
    public static CommandInfo GetCommandInfo(Type type)
    {
        var attr = type.GetCustomAttribute<CommandAttribute>();
        if (attr != null)
        {
            return new CommandInfo(attr.Name, attr.Description, type);
        }
        var name = type.Name;
        var tick = name.IndexOf('`');
        if (tick >= 0)
        {
            name = name.Substring(0, tick);
        }
        if (name.EndsWith("Command", StringComparison.Ordinal) && name.Length > "Command".Length)
        {
            name = name.Substring(0, name.Length - "Command".Length);
        }
        name = Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();
        return new CommandInfo(name, null, type);
    }
}
