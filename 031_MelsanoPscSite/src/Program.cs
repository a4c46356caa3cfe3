/*
 * Starts the application. Arguments are split into web-host arguments and tool arguments, the host
 * is built from the web ones, and the result then runs either the web app or a tool that receives
 * the tool arguments. ConfigureWebHostBuilder adds a platform-specific INI settings file, applies
 * the Spa engine's web-host setup and selects Startup.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System;
using System.Runtime.InteropServices;
using System.IO;
using Melsano.Spa.Engine;

namespace Melsano.Psc.Site
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            args.SplitWebAndToolArgs(out var webArgs, out var toolArgs);
            CreateHostBuilder(webArgs)
                .Build()
                .RunWebAppOrToolWithMelsanoSpa(toolArgs);
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
                    Host
                        .CreateDefaultBuilder(args)
                        .ConfigureWebHostDefaults(webBuilder =>
                        {
                            // Kept in a separate extension so the same setup can be applied to any
                            // IWebHostBuilder.
                            webBuilder.ConfigureWebHostBuilder();
                        });

        public static IWebHostBuilder ConfigureWebHostBuilder(this IWebHostBuilder webBuilder)
        {
            webBuilder.ConfigureAppConfiguration(options =>
            {
                // The two platform checks are separate ifs, so on any other OS no INI file is
                // added.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
	                // The path is built under the machine-wide common application data folder, not
	                // a per-user folder.
	                string configFilePath = Path.Combine(
		                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
		                "Melsano Software",
		                "PSC",
		                "appsettings.ini");
                    options.AddIniFileBeforeEnvironmentVariables(configFilePath, true, true);
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    string configFilePath = "/etc/melsano-psc/appsettings.conf";
	                options.AddIniFileBeforeEnvironmentVariables(configFilePath, true, true);
                }
            })
            .UseMelsanoSpaWebHostBuilderConfiguration()
            .UseStartup<Startup>();

            return webBuilder;
        }
    }
}
