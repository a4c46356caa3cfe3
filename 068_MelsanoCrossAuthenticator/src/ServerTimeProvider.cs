using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.CrossAuthenticator
{
	/// <summary>
	/// Provides the time of a server by requesting the time property of the http requests headers
	/// </summary>
	public static class ServerTimeProvider
	{
		/// <summary>
		/// Get or set the location where the common date and time will be requested
		/// </summary>
		public static Uri ServerUri { get; set; } = new Uri("https://www.google.com/");

		/// <summary>
		/// Gets the current time from the server
		/// </summary>
		/// <returns>A DateTime provided by the server</returns>
		public static async Task<DateTimeOffset> GetCurrentTimeAsync()
		{
			using (HttpClient httpClient = new HttpClient())
			{
				HttpResponseMessage response = null;

				// A connection failure returns local time instead of throwing. A non-success
				// status still uses the response's Date header.
				try
				{ response = await httpClient.GetAsync(ServerUri); }
				catch (Exception)
				{ // it was not possible to connect, so let's use the local time
					return DateTimeOffset.Now;
				}

				// The HTTP Date header has one-second resolution, so the result can trail the
				// server clock by up to a second.
				DateTimeOffset? date = response.Headers.Date;
				if (date == null)
					return DateTimeOffset.Now;

				return date.Value;
			}

		}
	}
}
