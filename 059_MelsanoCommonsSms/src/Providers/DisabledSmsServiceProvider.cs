/*
 * Stands in when SMS is switched off. Every send logs a warning with the number and then throws
 * SmsDisabledException, so no message is sent.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.Sms.Providers
{
	internal class DisabledSmsServiceProvider : ISmsServiceProvider
	{
		private readonly ILogger<DisabledSmsServiceProvider> logger;

		public DisabledSmsServiceProvider(ILogger<DisabledSmsServiceProvider> logger)
		{
			this.logger = logger;
		}

		public Task SendMessageAsync(string number, string message)
		{
			logger.LogWarning($"SMS message delivery triggered to {number}, but SMS sending is disabled");
			throw new SmsDisabledException();
		}

		public bool? IsConfigured()
		{
			// Null is never counted as configured, because callers check only for true.
			return null;
		}
	}
}
