/*
 * Sends through a provider obtained lazily and logs the outcome. Any failure is reported as an
 * SmsSendException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.Commons.Sms;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Commons.Sms
{
	public class SmsSenderBase : ISmsSender
	{
		private readonly IOptions<SmsOptions> optionsAccessor;
		private readonly Func<ISmsServiceProvider> providerFactory;
		private readonly ILogger logger;

		private ISmsServiceProvider _provider;
		/// <summary>
		/// Resolved on first access and then cached for this sender. If the factory throws, nothing
		/// is stored and the next send tries again.
		/// </summary>
		protected ISmsServiceProvider Provider => _provider ?? (_provider = providerFactory.Invoke());

		public SmsSenderBase(IOptions<SmsOptions> optionsAccessor, Func<ISmsServiceProvider> providerFactory, ILogger logger)
		{
			this.optionsAccessor = optionsAccessor;
			this.providerFactory = providerFactory;
			this.logger = logger;
		}

		/// <summary>
		/// Send a new SMS message to a given phone number.
		/// </summary>
		public async Task SendAsync(string number, string message)
		{
			try
			{
				await Provider.SendMessageAsync(number, message);

				// Logging errors are swallowed so that a message already sent is never reported as
				// a send failure.
				try
				{
					if (this.optionsAccessor.Value.SensitiveDataLoggingEnabled)
					{
						this.logger.LogInformation(SmsEventId.MessageSent, "SMS sent to {SmsNumber}: \"{SmsMessage}\"", number, message);
					}
					else
					{
						this.logger.LogInformation(SmsEventId.MessageSent, "SMS sent to {SmsNumber}", number);
					}
				}
				catch
				{
					// no-op
				}
			}
			catch (Exception ex)
			{
				try
				{
					if (this.optionsAccessor.Value.SensitiveDataLoggingEnabled)
					{
						// Includes the message body only when SensitiveDataLoggingEnabled is set;
						// otherwise it logs just the number.
						this.logger.LogWarning(SmsEventId.SendError, ex, "Error sending SMS to {SmsNumber}: \"{SmsMessage}\"", number, message);
					}
					else
					{
						this.logger.LogWarning(SmsEventId.SendError, ex, "Error sending SMS to {SmsNumber}", number);
					}
				}
				catch
				{
					// no-op
				}

				// An SmsSendException, including SmsBadNumberException, is rethrown unchanged.
				// Anything else is wrapped with the number, so an SmsDisabledException arrives as
				// the inner exception of an SmsSendException.
				if (ex is SmsSendException)
					throw;
				throw new SmsSendException(number, ex);
			}
		}
	}
}
