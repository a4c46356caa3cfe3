/*
 * Starts either the full TelreTo site or a minimal "standby" web app, depending on the arguments
 * and the STANDBY environment variable. Main splits the command line into web and tool arguments.
 * Standby mode applies only when there are no tool arguments and STANDBY parses as true. Otherwise
 * the host builder built here runs the web app or the tool. Configuration for the full host also
 * reads an OS-specific INI file.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Melsano.TelreTo.Site
{
    public class Program
    {
        public static void Main(string[] args)
        {
            args.SplitWebAndToolArgs(out var webArgs, out var toolArgs);

            // A missing or unparsable STANDBY value makes TryParse fail, so the full host starts.
            bool isStandby = toolArgs is null
                && bool.TryParse(Environment.GetEnvironmentVariable("STANDBY"), out var standby)
                && standby;

            if (isStandby) standBy();
            else CreateHostBuilder(webArgs).Build().RunWebAppOrToolWithMelsanoSpa(toolArgs);
        }

        private static void standBy()
        {
            var opts = new MelsanoSpaOptions();
            // No host configuration exists in standby mode, so options are filled with a null
            // first argument.
            Startup.ConfigureMelsanoSpa(null, opts);
            var optWrapper = Options.Create(opts);
            var appMgr = new ApplicationManager { AppAssembly = typeof(Startup).Assembly };
            var systemInfoProvider = new EngineSystemInfoProvider(optWrapper, appMgr);
            // The system info is read once, so both endpoints below serve the same snapshot for
            // the life of the process.
            var systemInfo = systemInfoProvider.GetSystemInfo();
            var app = WebApplication.CreateBuilder().Build();
            app.MapGet("/", () => $"{systemInfo.ProductName} {systemInfo.ProductVersion} -- STANDING BY ...");
            app.MapGet("/api/system/info", () => systemInfo);
            Console.WriteLine("Standing by indefinitely ...");
            // Run blocks until the app shuts down, which keeps the process standing by.
            app.Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                    .ConfigureWebHostDefaults(webBuilder =>
                    {
                        webBuilder
                            .ConfigureAppConfiguration(configureAppConfiguration)
                            .UseMelsanoSpaWebHostBuilderConfiguration()
                            .UseStartup<Startup>();
                    });
        }

        private static void configureAppConfiguration(WebHostBuilderContext context, IConfigurationBuilder configBuilder)
        {
            // The two platform checks are independent; on other platforms no INI file is added.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // CommonApplicationData is usually C:\ProgramData, giving C:\ProgramData\Melsano
                // Software\TelreTo Core\appsettings.ini.
                string iniFile = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "Melsano Software", "TelreTo Core", "appsettings.ini");
                configBuilder.AddIniFileBeforeEnvironmentVariables(iniFile, optional: true, reloadOnChange: true);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // On Linux the file path is fixed rather than derived from a special folder.
                string iniFile = "/etc/telretocore/appsettings.conf";
                configBuilder.AddIniFileBeforeEnvironmentVariables(iniFile, optional: true, reloadOnChange: true);
            }
        }
    }
}
