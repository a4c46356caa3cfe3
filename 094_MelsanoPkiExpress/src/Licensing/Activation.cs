/*
 * Decides whether the program is activated by loading a PEM-encoded signed activation from the
 * config folder and, optionally, from the user temp folder. When both exist it keeps the one with
 * the later activation date, then asks that activation to validate itself. Renewal decodes the
 * binary license, builds a request describing this machine and runtime, and posts it as JSON to
 * the activation API. It validates the signed reply and saves it to the temp folder, while
 * Activate saves an accepted activation to the config folder. Both folders use the same file name,
 * so whichever file is newer decides the next Check.
 */
using Melsano.Pki;
using Melsano.PkiExpress.Configuration;
using Newtonsoft.Json;
using Serilog;
using ILogger = Serilog.ILogger;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.PkiExpress.Licensing
{
    internal static class Activation
    {
        /// <summary>
        /// Default file name of the activation file.
        /// </summary>
        private const string ActivationFileName = "activation.pem";

        /// <summary>
        /// Url of the activation API.
        /// </summary>
        private const string ActivationApiEndpoint = "http://licensing.vendor.example/api/activation/pkie";

        /// <summary>
        /// Logger instance for the Activation class.
        /// </summary>
        private static readonly ILogger logger = Log.ForContext(typeof(Activation));

        /// <summary>
        /// Checks the current activation state, trying to get the most current activation file from the config folder and user's temporary folder. The most current file found is checked.
        /// </summary>
        /// <param name="pkiLicense">The license attached to the activation, in binary format, if present. Otherwise defined as null.</param>
        /// <param name="tryWithTemp">Set to true to also consider the activation file from the temp folder.</param>
        /// <returns>The activation state of PKIE.</returns>
        public static ActivationStates Check(bool tryWithTemp, out byte[] pkiLicense)
        {
            // The activation is left null only when neither folder yields a file, so pkiLicense is
            // null in that case; the null-conditionals carry that through without throwing.
            SignedActivation activation;
            var result = Check(tryWithTemp, out activation);
            pkiLicense = activation?.TbsActivation?.License;
            return result;
        }

        /// <summary>
        /// Checks the current activation state, trying to get the most current activation file from the config folder and user's temporary folder. The most current file found is checked.
        /// </summary>
        /// <param name="activation">The SignedActivation attached to the activation, if present. Otherwise defined as null.</param>
        /// <param name="tryWithTemp">Set to true to also consider the activation file from the temp folder.</param>
        /// <returns>The activation state of PKIE.</returns>
        public static ActivationStates Check(bool tryWithTemp, out SignedActivation activation)
        {
            // Must be assigned before the early NotActive return below, which happens when no file
            // could be read from either folder.
            activation = null;
            // Holds the config-folder activation; getActivation returns null both for a missing
            // file and for one that fails to read or decode.
            var tempActivation = getActivation(ConfigManager.ConfigDir);

            // The temp folder is read only when the caller asks for it; otherwise this stays null
            // and only the config-folder file can be chosen.
            var tryActivation = tryWithTemp ? getActivation(ConfigManager.UserTempDir) : null;

            SignedActivation checkedActivation;

            if (tryActivation != null && tempActivation != null)
            {
                // Only a strictly later date prefers the temp-folder file; on a tie the
                // config-folder one is kept. Example: temp dated the 10th and config dated the 5th
                // gives the temp file.
                checkedActivation = tryActivation.TbsActivation.ActivationDate > tempActivation.TbsActivation.ActivationDate ? tryActivation : tempActivation;
            }
            else if (tryActivation != null)
            {
                checkedActivation = tryActivation;
            }
            else if (tempActivation != null)
            {
                checkedActivation = tempActivation;
            }
            else
            {
                return ActivationStates.NotActive;
            }

            // The chosen activation is handed back even when the result is Stale or NotActive, so
            // callers can still read its embedded license, for instance to renew it.
            activation = checkedActivation;
            return check(checkedActivation);
        }

        /// <summary>
        /// Checks the current activation state. If everything is in place, the activation is valid.
        /// </summary>
        /// <param name="activation">Activation code</param>
        /// <returns>The activation state of PKIE.</returns>
        private static ActivationStates check(SignedActivation activation)
        {
            // All validation lives in SignedActivation.Active: the signature, the embedded
            // license, and the match with this machine's name and network interfaces.
            return activation.Active();
        }

        /// <summary>
        /// Tries to renew the activation, making a request to the activation API and saving to the user's temp folder the new activation code received.
        /// </summary>
        /// <param name="pkiLicense">License in binary format.</param>
        /// <returns>True if the activation has been renewed, and false otherwise.</returns>
        public static bool TryRenewActivation(byte[] pkiLicense)
        {
            // Every failure on the renewal path is logged and turned into false: license decoding,
            // the network call, a non-success HTTP status, or a reply that does not validate.
            try
            {
                logger.Information("[Startup] Will try to renew PKIE activation code");
                // DecodeBinary throws on a null or empty array, and the catch below turns that
                // into false.
                var newActivation = RequestActivation(License.DecodeBinary(pkiLicense));
                // Only Active passes, so a reply that is validly signed but matches another
                // machine (Stale) is rejected as well.
                if (check(newActivation) != ActivationStates.Active)
                {
                    throw new CommandException("Activation code error: the code is not valid or was issued for another computer", ReturnCodes.ActivationError);
                }
                logger.Information("[Startup] New activation code obtained and valid");
                // A failed save is only a warning and leaves the result true, because the new code
                // has already been checked.
                try
                {
                    saveActivation(newActivation, ConfigManager.UserTempDir);
                }
                catch (Exception ex)
                {
                    logger.Warning(ex, "Could not save new activation code to temp folder");
                }
                return true;
            } catch (Exception ex)
            {
                logger.Error(ex, "[Startup] Could not renew PKIE activation code");
                return false;
            }
        }

        /// <summary>
        /// Sends the activation request and blocks until the server replies.
        /// EnsureSuccessStatusCode throws on any non-success status. The deserialized reply is
        /// returned without checks; callers run check before trusting or saving it.
        /// </summary>
        public static SignedActivation RequestActivation(License pkiLicense)
        {
            // Create an HTTP client using the Proxy defined on Program.cs
            var handler = new HttpClientHandler() { Proxy = Program.WebProxy };
            var client = new HttpClient(handler);
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var request = GetActivationRequest(pkiLicense);
            var requestContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            // Task.Run runs the async calls on a thread-pool thread, and GetAwaiter().GetResult()
            // blocks the caller, rethrowing any failure without wrapping it in an
            // AggregateException.
            var json = Task.Run(async () =>
            {
                var response = await client.PostAsync(ActivationApiEndpoint, requestContent);
                return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
            }).GetAwaiter().GetResult();

            var signedActivation = JsonConvert.DeserializeObject<SignedActivation>(json);
            return signedActivation;
        }

        /// <summary>
        /// Writes an activation to the config folder only if it validates as Active. Stale and
        /// NotActive codes, and any save failure, surface as CommandException with the
        /// ActivationError return code.
        /// </summary>
        public static void Activate(SignedActivation activation)
        {
            if (check(activation) != ActivationStates.Active)
            {
                throw new CommandException("Activation code error: the code is not valid or was issued for another computer", ReturnCodes.ActivationError);
            }
            try
            {
                saveActivation(activation, ConfigManager.ConfigDir);
            }
            catch (Exception ex)
            {
                throw new CommandException($"Could not save activation code: {ex}", ReturnCodes.ActivationError);
            }
        }

        public static ActivationRequest GetActivationRequest(License license)
        {
            // Each environment probe has its own empty catch. A probe that throws leaves its field
            // at the default (null or false), and the remaining fields are still filled in.
            var env = new EnvironmentInfo();
            try { env.OSVersion = Environment.OSVersion.ToString(); } catch { }
            try { env.Is64BitProcess = Environment.Is64BitProcess; } catch { }
            try { env.Is64BitOperatingSystem = Environment.Is64BitOperatingSystem; } catch { }
            try { env.IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows); } catch { }
            try { env.IsLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux); } catch { }
            try { env.IsOSX = RuntimeInformation.IsOSPlatform(OSPlatform.OSX); } catch { }
            try { env.FrameworkDescription = RuntimeInformation.FrameworkDescription; } catch { }
            try { env.OSArchitecture = RuntimeInformation.OSArchitecture.ToString(); } catch { }
            try { env.OSDescription = RuntimeInformation.OSDescription; } catch { }
            try { env.ProcessArchitecture = RuntimeInformation.ProcessArchitecture.ToString(); } catch { }
            try { env.PkieVersion = Program.GetVersion(); } catch { }
            try { env.SdkVersion = Util.GetAssemblyVersionString(typeof(PkiConfig).Assembly); } catch { }

            return new ActivationRequest()
            {
                Environment = env,
                TbsActivation = GetTbsActivation(license)
            };
        }

        /// <summary>
        /// ActivationDate is the current local time, and it is what Check later compares to choose
        /// between folders. GetBinaryEncoded throws when the license has no signature.
        /// </summary>
        public static TbsActivation GetTbsActivation(License license)
        {
            return new TbsActivation()
            {
                ActivationDate = DateTimeOffset.Now,
                LicenseId = license.Id.ToString(),
                License = license.GetBinaryEncoded(),
                MachineName = Environment.MachineName,
                NetworkInterfaces = getNetworkInterfaces()
            };
        }

        /// <summary>
        /// Drops loopback and tunnel interfaces and those without a physical address, then sorts by
        /// address string so the reported list has a stable order.
        /// </summary>
        private static System.Collections.Generic.List<NetworkInterfaceModel> getNetworkInterfaces()
        {
            return NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .Select(n => new NetworkInterfaceModel(n))
                .Where(m => !string.IsNullOrEmpty(m.PhysicalAddress))
                .OrderBy(m => m.PhysicalAddress)
                .ToList();
        }

        /// <summary>
        /// A missing file and an unreadable or undecodable file both give null, so a corrupt file
        /// is treated like no activation at all; only the second case is logged.
        /// </summary>
        private static SignedActivation getActivation(string folderPath)
        {
            try
            {
                var filePath = Path.Combine(folderPath, ActivationFileName);
                if (File.Exists(filePath))
                {
                    return SignedActivation.Decode(File.ReadAllText(filePath, Util.PemFileEncoding));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error trying to open activation file " + folderPath);
            }
            return null;
        }

        /// <summary>
        /// Creates the folder if needed and overwrites any existing activation file there.
        /// </summary>
        private static void saveActivation(SignedActivation activation, string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            File.WriteAllText(Path.Combine(folderPath, ActivationFileName), activation.GetPemEncoded(), Util.PemFileEncoding);
        }

    }

    /// <summary>
    /// Request body serialized to JSON for the activation API: the to-be-signed activation plus a
    /// description of the runtime environment.
    /// </summary>
    public class ActivationRequest
    {
        public TbsActivation TbsActivation { get; set; }

        public EnvironmentInfo Environment { get; set; }
    }

    /// <summary>
    /// Runtime facts sent with an activation request; a field whose probe threw keeps its default
    /// value.
    /// </summary>
    public class EnvironmentInfo
    {
        public string OSVersion { get; set; }
        public bool Is64BitOperatingSystem { get; set; }
        public bool Is64BitProcess { get; set; }
        public bool IsWindows { get; set; }
        public bool IsLinux { get; set; }
        public bool IsOSX { get; set; }
        public string PkieVersion { get; set; }
        public string SdkVersion { get; set; }

        public string FrameworkDescription { get; set; }
        public string OSArchitecture { get; set; }
        public string OSDescription { get; set; }
        public string ProcessArchitecture { get; set; }
    }
}
