/*
 * Supplies the current time: the local and UTC clocks are read from the system, while
 * GetNetworkTimeAsync sends a GET to a public web server and uses the response's Date header as
 * the time. A connection failure is logged and rethrown wrapped in a new exception. A missing
 * header is logged and also raises an exception.
 */
namespace Melsano.Signer.Site.Services;

using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

/// <summary>
/// Service that gets the current time of user application, consulting external services
/// </summary>
public class TimeService : ITimeService {
	private readonly ILogger<TimeService> logger;
	private System.Net.Http.HttpClient client;

	/// <param name="logger"></param>
	public TimeService(ILogger<TimeService> logger) {
		client = new HttpClient();
		this.logger = logger;
	}

	/// <inheritdoc />
	public DateTimeOffset GetDateNow() => DateTimeOffset.Now;

	/// <inheritdoc />
	public DateTimeOffset? GetDate(DateTimeOffset? date) => (DateTimeOffset?)date;

	/// <inheritdoc />
	public async Task<long> GetNetworkTimeAsync() {
		HttpResponseMessage? googleResponse = null;
		try {
			googleResponse = await client.GetAsync($"https://www.google.com");
		} catch (Exception e) {
			logger.LogError(e, "Unable to get time from google.com");
			throw new Exception("Failed due to connectivity issues: ", e);
		}

		DateTimeOffset? dateHeader = googleResponse!.Headers.Date;

		if (dateHeader == null) {
			logger.LogError("No date header returned from google.com");
			throw new Exception("No date header in the response");
		}

		// The Date header carries whole seconds, so the millisecond count returned is a multiple
		// of 1000.
		return dateHeader.Value.ToUnixTimeMilliseconds();
	}

	/// <inheritdoc />
	public DateTime GetUtcNow() {
		return DateTime.UtcNow;
	}
}
