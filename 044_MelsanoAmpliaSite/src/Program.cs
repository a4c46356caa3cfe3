/*
 * Starts the application either as the full web host or as a bare standby web app that only
 * reports product information. Standby runs when the STANDBY environment variable is true and no
 * tool arguments were given. The full host adds platform-specific optional settings files, resets
 * its log providers and applies the SPA and Startup configuration. It then runs either the web app
 * or a command-line tool, depending on the tool arguments.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site;

public class Program
{
    public static void Main(string[] args)
    {
        // Splits arguments into: 1) web-app-specific (after '--') and 2) cli-tool-specific (before '--').
        args.SplitWebAndToolArgs(out var webArgs, out var toolArgs);

        // This code was added here to enable running during setup without
        // the need of a proper appsettings.json file.
        if (toolArgs == null && bool.TryParse(Environment.GetEnvironmentVariable("STANDBY"), out var standby) && standby)
        {
            // Returning here means the configured host is never built.
            standBy();
            return;
        }

        // Only the web-side arguments reach the host builder; the tool arguments decide what
        // RunWebAppOrToolWithMelsanoSpa runs.
        var host = CreateHostBuilder(webArgs).Build();
        host.RunWebAppOrToolWithMelsanoSpa(toolArgs);
    }

    private static void standBy()
    {
        // Filled by the same Startup.ConfigureMelsanoSpa the full app uses, so the standby report
        // uses the same SPA settings.
        var options = new MelsanoSpaOptions();
        Startup.ConfigureMelsanoSpa(options);
        
        var systemInfo = new EngineSystemInfoProvider(Options.Create(options), new ApplicationManager
        {
            AppAssembly = Assembly.GetAssembly(typeof(Startup))!
        }).GetSystemInfo();
        
        // Built with no arguments and none of the settings files added below; the variable holds
        // the built app, not a builder.
        var builder = WebApplication.CreateBuilder().Build();

        builder.MapGet("/", () => $"{systemInfo.ProductName} {systemInfo.ProductVersion} -- STANDING BY ...");
        builder.MapGet("/api/system/info", () => systemInfo);

        Console.WriteLine("Standing by indefinitely ...");
        // Run blocks until the process is shut down.
        builder.Run();
    }

    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureWebHostDefaults(webBuilder =>
            {
              webBuilder
                .ConfigureAppConfiguration(options =>
                {
                  // On platforms other than Windows and Linux neither block runs, so only the
                  // default configuration sources apply.
                  if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                  {
                    options.AddJsonFileBeforeEnvironmentVariables("appsettings.iis.json", optional: true, reloadOnChange: true);
                    options.AddIniFileBeforeEnvironmentVariables(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melsano Software", "Amplia", "appsettings.ini"), optional: true, reloadOnChange: true);
                  }

                  if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                  {
                    options.AddJsonFileBeforeEnvironmentVariables("/etc/amplia/appsettings.linux.json", optional: true, reloadOnChange: true);
                    options.AddIniFileBeforeEnvironmentVariables("/etc/amplia/appsettings.conf", optional: true, reloadOnChange: true);
                  }
                })
                .ConfigureLogging(logging =>
                {
                  // Removes the default providers before adding console, debug and event-source
                  // logging.
                  logging.ClearProviders();
                  logging.AddConsole();
                  logging.AddDebug();
                  logging.AddEventSourceLogger();
                })
                .UseMelsanoSpaWebHostBuilderConfiguration()
                .UseStartup<Startup>();
            });
}
