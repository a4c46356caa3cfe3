/*
 * Simulates sending. SendMessageAsync only logs the number and text as a warning and completes at
 * once, with no network access.
 */
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Melsano.Commons.Sms.Providers
{
    public class SimulatorSmsServiceProvider : ISmsServiceProvider
    {
        public const string ProviderType = "Simulator";

        private readonly ILogger<SimulatorSmsServiceProvider> logger;

        public SimulatorSmsServiceProvider(ILogger<SimulatorSmsServiceProvider> logger)
        {
            this.logger = logger;
        }

        public Task SendMessageAsync(string number, string message)
        {
            logger.LogWarning($"[SMS SIMULATION] Message delivery triggered to {number}: \"{message}\"");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Null tells callers the configuration state is undetermined, since this provider takes no
        /// settings.
        /// </summary>
        public bool? IsConfigured()
        {
            return null;
        }
    }
}
