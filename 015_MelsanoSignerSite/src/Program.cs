/*
 * Builds the generic host with web defaults and either serves the web application or runs a tool,
 * depending on the arguments. Main and CreateTypedHostBuilder share one configuration path,
 * configureWebHostBuilder, and differ only in the Startup type they register. On Windows or Linux,
 * that path adds an optional platform-specific JSON file that reloads on change. It then adds a
 * configuration source for notification providers backed by the database and applies the
 * MelsanoSpa host settings.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System;
using System.Runtime.InteropServices;

namespace Melsano.Signer.Site
{
    public static class Program
    {
        /// <summary>
        /// Entry point. Splits the command-line args into web and tool args and either starts the
        /// application as a Web API application or runs the requested tool.
        /// </summary>
        public static void Main(string[] args) {

            // Only the tool portion is kept here. The web portion is discarded because the full
            // argument array is passed to the builder below.
            MelsanoSpaWebHostExtensions.SplitWebAndToolArgs(args, out _, out var toolArgs);
            var builder = CreateHostBuilder(args);
            var host = builder.Build();
            // The tool arguments decide whether the built host runs a tool or serves the web
            // application.
            host.RunWebAppOrToolWithMelsanoSpa(toolArgs);
        }


        /// <summary>
        /// Gets the host builder sem run interativo.
        /// </summary>
        /// <param name="args">Os argumentos.</param>
        /// <returns></returns>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            createHostBuilder(
                args,
                (webBuilder) => {
                    webBuilder.ConfigureWebHostBuilder();
                });

        /// <summary>
        /// Gets the host builder sem run interativo.
        /// </summary>
        /// <param name="args">Os argumentos.</param>
        /// <returns></returns>
        public static IHostBuilder CreateTypedHostBuilder<TStartup>(string[] args) where TStartup : class =>
            createHostBuilder(
                args,
                (webBuilder) => {
                    webBuilder.ConfigureTypedWebHostBuilder<TStartup>();
                });

        /// <summary>
        /// CreateDefaultBuilder receives the arguments, so they also reach configuration as
        /// command-line values.
        /// </summary>
        private static IHostBuilder createHostBuilder(string[] args, Action<IWebHostBuilder> configure)
            => Host.CreateDefaultBuilder(args).ConfigureWebHostDefaults(configure);

        public static IWebHostBuilder ConfigureWebHostBuilder(this IWebHostBuilder webBuilder) =>
                configureWebHostBuilder(webBuilder)
                .UseStartup<Startup>();

        /// <summary>
        /// This uses the same configuration as ConfigureWebHostBuilder but registers the supplied
        /// startup class in place of Startup.
        /// </summary>
        public static IWebHostBuilder ConfigureTypedWebHostBuilder<TStartup>(this IWebHostBuilder webBuilder) where TStartup : class =>
               configureWebHostBuilder(webBuilder)
               .UseStartup<TStartup>();


        private static IWebHostBuilder configureWebHostBuilder(IWebHostBuilder webBuilder) =>
                 webBuilder
                .ConfigureAppConfiguration((options) => {
                    // The file is optional, so a missing file is not an error, and edits to it are
                    // reloaded while the application runs.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        options.AddJsonFileBeforeEnvironmentVariables("appsettings.iis.json", optional: true, reloadOnChange: true);

                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        options.AddJsonFileBeforeEnvironmentVariables("/etc/melsano-signer/appsettings.linux.json", optional: true, reloadOnChange: true);

                    // This source is appended after the JSON files and the default sources. Keys
                    // it supplies therefore take precedence over the same keys from those sources.
                    options.Add(new Services.NotificationProviders.NotificationProviderDatabaseConfigurationSource());
                })
                .UseMelsanoSpaWebHostBuilderConfiguration();
    }
}
