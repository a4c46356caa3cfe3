/*
 * Entry point of the pkie command-line tool. Main runs configure first, then run. configure
 * initializes ConfigManager, prepares the user temp directory and sets up a rolling Serilog file
 * log. It then sets an optional web proxy and Melsano.Pki settings such as download and request
 * timeouts, and its failures are collected or logged rather than ending the program. run picks a
 * command by the first argument and passes it the rest. A CommandException becomes that command's
 * return code, and any other exception reaching Main becomes UnknownError.
 */
using Melsano.PkiExpress.Commands;
using Melsano.PkiExpress.Configuration;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Melsano.PkiExpress {
    internal class Program {
        public const string Name = "pkie";
        public const string Title = "Melsano PKI Express";
        /// <summary>
        /// Log size at which Serilog rolls to a new file: 4,194,304 bytes = 4 × 1024 × 1024.
        /// </summary>
        private const int FileSizeLimitBytes = 4194304;  // 4 MB
        /// <summary>
        /// How many rolled log files Serilog keeps; it deletes older ones beyond this count.
        /// </summary>
        private const int RetainedFileCountLimit = 64;
        /// <summary>
        /// Port used when ProxyHost is set but ProxyPort is empty.
        /// </summary>
        public const int DefaultProxyPort = 80;

        /// <summary>
        /// Created before Log.Logger is configured, so configure re-creates it once the file logger
        /// exists; until then messages go to the logger current at startup.
        /// </summary>
        static ILogger logger = Log.ForContext<Program>();

        /// <summary>
        /// Searched by TryGetCommand in array order, and the first case-insensitive Name match
        /// wins, so a later entry with a duplicate name would never be chosen.
        /// </summary>
        public static readonly Command[] Commands = new Command[] {
            new ListCertificatesCommand(),
            new ReadCertificateCommand(),
            new CreatePfxCommand(),
            new ImportPfxCommand(),
            new SignDataCommand(),
            new SignHashCommand(),
            new SignCadesCommand(),
            new SignPadesCommand(),
            new SignXmlCommand(),
            new StartCadesCommand(),
            new StartPadesCommand(),
            new StartXmlCommand(),
            new StartAuthCommand(),
            new CompleteSigCommand(),
            new CompleteAuthCommand(),
            new OpenCadesCommand(),
            new OpenPadesCommand(),
            new StampPdfCommand(),
            new EditPdfCommand(),
            new MergeCmsCommand(),
            new GenerateKeyCommand(),
            new ListTimeZonesCommand(),
            new ConfigCommand(),
            new ActivateCommand(),
            new HelpCommand()
        };

        /// <summary>
        /// Set only by configure when a proxy host is configured and its port parses; otherwise it
        /// stays null, and that null is what PkiConfig.WebProxy receives.
        /// </summary>
        public static IWebProxy WebProxy { get; private set; }

        public static int Main(string[] args) {
            ReturnCodes returnCode;

            // Exceptions that run does not turn into a return code, and any exception thrown by
            // configure outside its own try blocks, end up here.
            try {
                configure();
                returnCode = run(args);
            } catch (Exception ex) {
                logger.Fatal(ex, "Unhandled exception was thrown");
                Console.WriteLine("Fatal unknown error: " + ex);
                returnCode = ReturnCodes.UnknownError;
            }

            // The ReturnCodes value is the process exit code.
            return (int)returnCode;
        }

        private static void configure() {
            // Errors raised before logging is set up are held here and written once the logger
            // exists.
            var exceptions = new List<Tuple<Exception, string>>();
            ConfigManager.Initialize();
            try {
                if (!Directory.Exists(ConfigManager.UserTempDir)) {
                    Directory.CreateDirectory(ConfigManager.UserTempDir);
                }
            } catch (Exception ex) {
                exceptions.Add(new Tuple<Exception, string>(ex, "Error creating user temp directory '" + ConfigManager.UserTempDir + "'"));
            }

            try {
                string logDir = ConfigManager.LogDir;
                // Falls back to the user temp directory when no log directory is configured or a
                // probe file cannot be created in it.
                if (string.IsNullOrEmpty(logDir) || !isDirectoryWritable(logDir)) {
                    logDir = ConfigManager.UserTempDir;
                }
                string logFilePath = Path.Combine(logDir, ConfigManager.UserName + ".log");

                // LogLevel may be a number, cast directly (for example "1" gives Debug), or an
                // enum name such as "Warning"; any other value leaves Information.
                LogEventLevel logLevel = LogEventLevel.Information;
                int logLevelValue;
                if (int.TryParse(ConfigManager.LogLevel, out logLevelValue)) {
                    logLevel = (LogEventLevel)logLevelValue;
                } else {
                    LogEventLevel logLevelOut;
                    if (Enum.TryParse(ConfigManager.LogLevel, out logLevelOut)) {
                        logLevel = logLevelOut;
                    }
                }

                // The file sink accepts every level from Verbose up, so MinimumLevel alone
                // filters. shared lets several pkie processes append to the same file, and
                // rollOnFileSizeLimit starts a new file at 4 MB.
                Log.Logger = new LoggerConfiguration()
                    .WriteTo.File(logFilePath, LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level}] {SourceContext} {Message}" + Environment.NewLine + "{Exception}",
                    fileSizeLimitBytes: FileSizeLimitBytes,
                    shared: true,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: RetainedFileCountLimit)
                    .MinimumLevel.Is(logLevel)
                    .CreateLogger();
                // Contextual loggers taken earlier are bound to the previous Log.Logger, so both
                // are rebuilt here to write to the new file.
                logger = Log.ForContext<Program>();
                ConfigManager.logger = Log.ForContext(typeof(ConfigManager));
                logger.Debug($"{logFilePath} set to log level {logLevel}");

                // Replays errors collected before the logger existed, such as a failure to create
                // the temp directory.
                foreach (var exception in exceptions) {
                    logger.Error(exception.Item1, exception.Item2);
                }
            } catch { /* If anything is preventing logging, we don't mind */ }

            // The proxy is set up only when a host is configured. A non-numeric port throws inside
            // the try, which logs the error and leaves WebProxy null.
            if (!string.IsNullOrEmpty(ConfigManager.ProxyHost)) {
                try {
                    int proxyPort;
                    if (string.IsNullOrEmpty(ConfigManager.ProxyPort)) {
                        proxyPort = DefaultProxyPort;
                    } else if (!int.TryParse(ConfigManager.ProxyPort, out proxyPort)) {
                        throw new Exception("Invalid value for proxy port: " + ConfigManager.ProxyPort);
                    }
                    logger.Debug($"Using proxy {ConfigManager.ProxyHost}:{proxyPort}");
                    var proxy = new WebProxy(ConfigManager.ProxyHost, proxyPort);
                    // Local addresses are reached directly instead of through the proxy.
                    proxy.BypassProxyOnLocal = true;
                    if (!string.IsNullOrEmpty(ConfigManager.ProxyUsername)) {
                        var password = ConfigManager.ProxyPassword ?? "";
                        proxy.Credentials = new NetworkCredential(ConfigManager.ProxyUsername, password);
                        // Only the password's length is logged, as asterisks; a missing password
                        // becomes an empty string.
                        logger.Debug("Proxy username: " + ConfigManager.ProxyUsername + " / password: " + new string('*', password.Length));
                    } else if (!string.IsNullOrEmpty(ConfigManager.ProxyPassword)) {
                        // A password without a username is not used.
                        logger.Warning("Ignoring proxy password");
                    }
                    WebProxy = proxy;
                } catch (Exception ex) {
                    logger.Error(ex, "Error setting proxy");
                }
            }
            // All these settings share one try, so an invalid timeout stops the ones after it. For
            // example, a bad CrlDownloadTimeout skips the CA issuers and timestamp timeouts. By
            // then the logger, temp path and proxy are already applied.
            try {
                SerilogPkiLogger.Configure();
                Melsano.Pki.PkiConfig.TempPath = ConfigManager.UserTempDir;
                Melsano.Pki.PkiConfig.PreemptiveCrlDownload = false;
                Melsano.Pki.PkiConfig.WebProxy = WebProxy;

                if (!string.IsNullOrEmpty(ConfigManager.CrlDownloadTimeout)) {
                    double crlDownloadTimeout;
                    // Timeouts are seconds and may be fractional; "2.5" becomes 2.5 seconds.
                    // double.TryParse uses the current culture's number format.
                    if (!double.TryParse(ConfigManager.CrlDownloadTimeout, out crlDownloadTimeout)) {
                        throw new Exception("Invalid value for config.CrlDownloadTimeout: " + ConfigManager.CrlDownloadTimeout);
                    }
                    Pki.PkiConfig.CrlDownloadTimeout = TimeSpan.FromSeconds(crlDownloadTimeout);
                    logger.Debug($"Using CRL download timeout: {crlDownloadTimeout} seconds");
                }
                if (!string.IsNullOrEmpty(ConfigManager.CAIssuersDownloadTimeout)) {
                    double caIssuersDownloadTimeout;
                    if (!double.TryParse(ConfigManager.CAIssuersDownloadTimeout, out caIssuersDownloadTimeout)) {
                        throw new Exception("Invalid value for config.CAIssuersDownloadTimeout: " + ConfigManager.CAIssuersDownloadTimeout);
                    }
                    Pki.PkiConfig.CAIssuersDownloadTimeout = TimeSpan.FromSeconds(caIssuersDownloadTimeout);
                    logger.Debug($"Using CA issuers download timeout: {caIssuersDownloadTimeout} seconds");
                }
                if (!string.IsNullOrEmpty(ConfigManager.TimestampRequestTimeout)) {
                    double timestampRequestTimeout;
                    if (!double.TryParse(ConfigManager.TimestampRequestTimeout, out timestampRequestTimeout)) {
                        throw new Exception("Invalid value for config.TimestampRequestTimeout: " + ConfigManager.TimestampRequestTimeout);
                    }
                    Pki.PkiConfig.TimestampRequestTimeout = TimeSpan.FromSeconds(timestampRequestTimeout);
                    logger.Debug($"Using timestamp request timeout: {timestampRequestTimeout} seconds");
                }
            } catch (Exception ex) {
                logger.Error(ex, "Error configuring timeouts");
            }
        }

        /// <summary>
        /// Probes writability by creating a randomly named file with a 1-byte buffer that is
        /// deleted on close. Any failure, including a missing directory, counts as not writable.
        /// </summary>
        private static bool isDirectoryWritable(string dirPath) {
            try {
                using (var fs = File.Create(
                    Path.Combine(dirPath, Path.GetRandomFileName()),
                    1,
                    FileOptions.DeleteOnClose)) { }
                return true;
            } catch {
                return false;
            }
        }

        public static bool TryGetCommand(string commandName, out Command command) {
            command = Commands.FirstOrDefault(c => c.Name.Equals(commandName, StringComparison.OrdinalIgnoreCase));
            return command != null;
        }

        private static ReturnCodes run(string[] args) {
            string commandName;
            List<string> options;
            // No arguments at all runs the help command.
            if (!args.Any()) {
                commandName = "help";
                options = new List<string>();
            } else {
                commandName = args[0];
                options = args.Skip(1).ToList();
            }

            try {
                // The minimum-version check runs before the command name is resolved, so it
                // applies even when the name is unrecognized.
                checkMinVersion(options);

                Command command;
                if (!TryGetCommand(commandName, out command)) {
                    throw new BadSyntaxException("Unrecognized command: " + commandName);
                }
                return command.Run(options);
            } catch (CommandException ex) {
                logger.Warning(ex, "Error executing command");
                Console.WriteLine(ex.Message);
                return ex.ReturnCode;
            }
        }

        private static void checkMinVersion(List<string> options) {
            int minVerOptionIndex = options.FindIndex(o => o.Equals("-m", StringComparison.OrdinalIgnoreCase) || o.Equals("--min-ver", StringComparison.OrdinalIgnoreCase));
            if (minVerOptionIndex >= 0) {
                // The option needs a value after it; for options [-m] the index 0 is not below
                // Count - 1 = 0, so it is rejected.
                if (minVerOptionIndex >= options.Count - 1) {
                    throw new BadSyntaxException("Invalid number of parameters for \"min-ver\" option");
                }
                string minVerString = options[minVerOptionIndex + 1];
                Version minVer;
                if (!Version.TryParse(minVerString, out minVer)) {
                    throw new BadSyntaxException("Invalid format for minimum version number: " + minVerString);
                }
                Version currentVer = Util.GetAssemblyVersion(typeof(Program).Assembly);
                if (currentVer < minVer) {
                    throw new CommandException("This operation requires PKI Express " + Util.GetVersionString(minVer) + ". Please update to the latest available version. Your current version is " + Util.GetVersionString(currentVer), ReturnCodes.UpdateNeeded);
                }
            }
        }

        public static string GetVersion() {
            return Util.GetAssemblyVersionString(typeof(Program).Assembly);
        }
    }
}
