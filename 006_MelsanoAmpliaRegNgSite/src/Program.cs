/*
 * Picks one of two start modes after the engine helper splits the command line into web and tool
 * arguments. With no tool arguments and STANDBY set to true, it starts a bare web app that only
 * reports product information. Otherwise it builds the full host from Startup and either serves
 * the site or runs the requested tool. The host builder adds optional, reloadable INI
 * configuration files whose location depends on the operating system.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Hangfire;
using Melsano.AmpliaRegNg.Api.Validators;
using Melsano.AmpliaRegNg.Site;
using Melsano.AmpliaRegNg.Site.Authentication;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Validators;
using Melsano.Commons.Whatsapp;
using Melsano.DataAnnotations;
using Melsano.PdfService.Client;
using Melsano.SerproClient;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.DataStorage;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.TelreTo.Client;

namespace Melsano.AmpliaRegNg.Site;

public class Program
{
    public static void Main(string[] args)
    {
        // args is replaced by its web-only part. toolArgs stays null when no tool was requested,
        // which the standby check tests for.
        MelsanoSpaWebHostExtensions.SplitWebAndToolArgs(args, out args, out var toolArgs);

        // bool.TryParse accepts "true" in any casing. An absent or unparsable variable counts as
        // false and leads to a normal start, and standby never applies when a tool is run.
        if (toolArgs == null && bool.TryParse(Environment.GetEnvironmentVariable("STANDBY"), out bool standBy) && standBy)
        {
            // Qualified with the class name because the local bool standBy, declared in the
            // condition, hides the method name here.
            Program.standBy();
        }
        else
        {
            CreateHostBuilder(args).Build().RunWebAppOrToolWithMelsanoSpa(toolArgs);
        }
    }

    /// <summary>
    /// Builds none of the app's services. It reuses Startup.ConfigureMelsanoSpa so the reported
    /// product name matches the full site, computes the system info once, and serves two fixed GET
    /// routes until the process stops.
    /// </summary>
    private static void standBy()
    {
        var spaOptions = new MelsanoSpaOptions();

        Startup.ConfigureMelsanoSpa(spaOptions);

        var options = Options.Create(spaOptions);

        var systemInfoProvider = new EngineSystemInfoProvider(
                options,
                new Melsano.Spa.Engine.ApplicationManager { AppAssembly = typeof(Startup).Assembly }
                );

        var systemInfo = systemInfoProvider.GetSystemInfo();

        // CreateBuilder gets no arguments, so the command line does not reach this app.
        var app = WebApplication.CreateBuilder().Build();
        app.MapGet("/", () => systemInfo.ProductName + " " + systemInfo.ProductVersion + " -- STANDING BY ...");
        app.MapGet("/api/system/info", () => systemInfo);
        Console.WriteLine("Standing by indefinitely ...");
        app.Run();
    }

    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder
                    .ConfigureAppConfiguration((_, configBuilder) =>
                    {
                        // The Windows and Linux checks are independent; on any other platform no
                        // extra file is added.
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            AppConfigurationExtensions.AddIniFileBeforeEnvironmentVariables(configBuilder,
                                Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    "Melsano Software", "Amplia Reg", "appsettings.ini"), optional: true, reloadOnChange: true);
                        }

                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            AppConfigurationExtensions.AddIniFileBeforeEnvironmentVariables(configBuilder, "/etc/ampliareg/appsettings.conf", optional: true, reloadOnChange: true);
                        }
                    })
                    .UseMelsanoSpaWebHostBuilderConfiguration()
                    .UseStartup<Startup>();
            });
}
