/*
 * Prints the usage line, then every command known to the CommandManager, one per line. Each name
 * is left-aligned in a 36-character column and followed by its description.
 */
namespace Melsano.Spa.Engine.Commands;

/// <summary>
/// Lists the commands of the command line tool.
/// </summary>
[Command("help", "Lists the available commands")]
public class HelpCommand : ICommand
{
    private readonly CommandManager commandManager;

    public HelpCommand(CommandManager commandManager)
    {
        this.commandManager = commandManager;
    }

    public Task RunAsync(List<string> args)
    {
        Console.WriteLine("Usage: <command> [arguments] [-- <web host arguments>]");
        Console.WriteLine("Commands:");
        foreach (var command in commandManager.Commands)
        {
            // A name longer than 36 characters is not cut; it pushes its description further
            // right.
            Console.WriteLine($"  {command.Name,-36} {command.Description}");
        }
        return Task.CompletedTask;
    }
}
