/*
 * Passes a lambda instead of a provider, so the factory's GetProvider runs on the first send and
 * not at construction.
 */
using System.Net.Http;
using Melsano.Commons.Sms;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Commons.Sms
{
	public class SmsSender : SmsSenderBase
	{
		public SmsSender(IOptions<SmsOptions> optionsAccessor, ISmsServicesFactory servicesFactory, ILogger<SmsSender> logger)
			: base(optionsAccessor, () => servicesFactory.GetProvider(), logger)
		{
		}
	}
}
