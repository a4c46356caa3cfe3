/*
 * Supplies current time values: local and UTC clock readings, a pass-through for optional dates,
 * and a network time read from the Date header of an HTTP response from a fixed public web site.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services
{
	public class TimeService : ITimeService
	{
		readonly ILogger<TimeService> logger;
		HttpClient client;
		
		public TimeService(ILogger<TimeService> logger)
		{
			this.client = new HttpClient();
			this.logger = logger;
		}

		public DateTimeOffset GetDateNow() => DateTimeOffset.Now;

		public DateTimeOffset? GetDate(DateTimeOffset? date) => date;

		public async Task<long> GetNetworkTimeAsync()
		{
			HttpResponseMessage response = null;
			
			try {
				response = await this.client.GetAsync("https://www.google.com");
			}
			catch (Exception ex) {
				this.logger.LogError(ex, "Unable to get time from google.com");
				throw new Exception("Failed due to connectivity issues: ", ex);
			}

			// Any status code is accepted as long as a Date header is present. That header has
			// one-second resolution, so the returned millisecond value is always a multiple of
			// 1000.
			DateTimeOffset? timeFromResponse = response!.Headers.Date;
			if (timeFromResponse == null) {
				this.logger.LogError("No date header returned from google.com");
				throw new Exception("No date header in the response");
			}

			return timeFromResponse.Value.ToUnixTimeMilliseconds();
		}

		public DateTime GetUtcNow() => DateTime.UtcNow;
	}
}
