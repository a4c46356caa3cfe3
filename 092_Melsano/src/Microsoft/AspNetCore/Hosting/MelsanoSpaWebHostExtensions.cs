using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Commands;

namespace Microsoft.AspNetCore.Hosting;

/// <summary>
/// Host-side entry points of the engine: how a site's Main splits its arguments, configures its web host and
/// runs either the web application or one command of its command line tool.
/// </summary>
public static class MelsanoSpaWebHostExtensions
{
    /// <summary>
    /// Splits the program arguments into the command line tool's (before "--") and the web host's (after "--").
    /// Without "--", arguments that start with a command name (not with "-") are the tool's; otherwise all are the
    /// web host's. toolArgs is null when no command is given, which means: run the web application.
    /// </summary>
    public static void SplitWebAndToolArgs(this string[] args, out string[] webArgs, out List<string>? toolArgs)
    {
        var separator = Array.IndexOf(args, "--");
        if (separator >= 0)
        {
            toolArgs = args.Take(separator).ToList();
            webArgs = args.Skip(separator + 1).ToArray();
        }
        else if (args.Length > 0 && !args[0].StartsWith("-", StringComparison.Ordinal))
        {
            toolArgs = args.ToList();
            webArgs = Array.Empty<string>();
        }
        else
        {
            toolArgs = null;
            webArgs = args;
        }
        if (toolArgs != null && toolArgs.Count == 0)
        {
            toolArgs = null;
        }
    }

    /// <summary>
    /// The engine's web host settings: the content root is the application's folder, so the SPA files and
    /// settings files are found whatever the working directory.
    /// </summary>
    public static IWebHostBuilder UseMelsanoSpaWebHostBuilderConfiguration(this IWebHostBuilder webBuilder)
    {
        return webBuilder
            .UseContentRoot(AppContext.BaseDirectory)
            .CaptureStartupErrors(false);
    }

    /// <summary>
    /// Without tool arguments: runs the engine's start (database, blob storages, licence, initializers, jobs) and
    /// then the web application until it stops. With tool arguments: runs that command and sets the exit code.
    /// </summary>
    public static void RunWebAppOrToolWithMelsanoSpa(this IHost host, List<string>? toolArgs)
    {
        if (toolArgs == null)
        {
            StartMelsanoSpaAsync(host).GetAwaiter().GetResult();
            host.Run();
        }
        else
        {
            var commandManager = host.Services.GetService<CommandManager>() ?? new CommandManager();
            Environment.ExitCode = commandManager.RunAsync(host.Services, toolArgs).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Runs the engine's application start in a service scope; a failure is logged and stops the start.
    /// </summary>
    public static async Task StartMelsanoSpaAsync(this IHost host)
    {
        using var scope = host.Services.CreateScope();
        var starter = scope.ServiceProvider.GetService<IApplicationStarter>();
        if (starter == null)
        {
            return;
        }
        try
        {
            await starter.StartAsync();
        }
        catch (Exception ex)
        {
            host.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Melsano.Spa.Engine")
                .LogCritical(EventIds.ApplicationStartError, ex, "Error starting the application");
            throw;
        }
    }
}
