/*
 * Sends an SMS by posting a JSON body with "to" and "message" fields to a configured endpoint. It
 * adds an Authorization or X-Api-Key header according to AuthType. IsConfigured reports whether
 * the fields needed by that auth type are present. SendMessageAsync checks those fields again and
 * throws if one is missing. A non-success status becomes an exception that carries the response
 * body.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Commons.Sms.Providers
{
	public class GenericOptions
	{
		public string Endpoint { get; set; }
		public GenericAuthTypes AuthType { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string BearerToken { get; set; }
		public string ApiKey { get; set; }
	}

	public class GenericSmsServiceProvider : ISmsServiceProvider
	{
		public const string ProviderType = "Generic";
		private readonly IOptions<GenericOptions> optionsAccessor;
		private readonly HttpClient httpClient;
		public const string JsonMimeType = "application/json";

		public GenericSmsServiceProvider(HttpClient httpClient, IOptions<GenericOptions> optionsAccessor)
		{
			this.optionsAccessor = optionsAccessor;
			this.httpClient = httpClient;
		}

		public bool? IsConfigured()
		{
			// Without an endpoint nothing can be sent, so the auth fields are not examined.
			if (String.IsNullOrEmpty(optionsAccessor.Value.Endpoint))
				return false;

			switch (optionsAccessor.Value.AuthType)
			{
				case GenericAuthTypes.Bearer:
					return !String.IsNullOrEmpty(optionsAccessor.Value.BearerToken);
				case GenericAuthTypes.Basic:
					return !String.IsNullOrEmpty(optionsAccessor.Value.Username) && !String.IsNullOrEmpty(optionsAccessor.Value.Password);
				case GenericAuthTypes.ApiKey:
					return !String.IsNullOrEmpty(optionsAccessor.Value.ApiKey);
				case GenericAuthTypes.NoAuth:
					return true;
				// Any AuthType value outside the four named cases counts as not configured.
				default:
					return false;
			}
		}

		public async Task SendMessageAsync(string number, string message)
		{
			if (String.IsNullOrEmpty(optionsAccessor.Value.Endpoint))
				throw new InvalidOperationException("Endpoint must be provided");

			if (String.IsNullOrEmpty(number))
				throw new InvalidOperationException("Empty phone number");

			var content = new GenericPostRequest
			{
				To = number,
				Message = message
			};

			var httpMessage = new HttpRequestMessage(HttpMethod.Post, optionsAccessor.Value.Endpoint);

			// Runs before the headers are built, so a missing credential fails with a
			// FormatException naming the empty field instead of sending a request without it.
			checkAuthValues();

			switch (optionsAccessor.Value.AuthType)
			{
				case GenericAuthTypes.Bearer:
					httpMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", optionsAccessor.Value.BearerToken);
					break;
				case GenericAuthTypes.Basic:
					// Joins "username:password", encodes it as ASCII and then Base64, so "user:pw"
					// becomes "dXNlcjpwdw=="; ASCII turns any non-ASCII character into '?'.
					string authHeaderValue = Convert.ToBase64String(Encoding.ASCII.GetBytes(optionsAccessor.Value.Username + ":" + optionsAccessor.Value.Password));
					httpMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", authHeaderValue);
					break;
				case GenericAuthTypes.ApiKey:
					httpMessage.Headers.Add("X-Api-Key", optionsAccessor.Value.ApiKey);
					break;
			}

			httpMessage.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, JsonMimeType);

			var httpResponse = await httpClient.SendAsync(httpMessage);
			// The body is read before the status check so that the reply can go into the exception
			// message.
			var responseContent = await httpResponse.Content.ReadAsStringAsync();
			try
			{
				httpResponse.EnsureSuccessStatusCode();
			}
			catch (Exception ex)
			{
				// The HttpRequestException from the status check is kept as the inner exception.
				throw new Exception("Error sending SMS: " + responseContent, ex);
			}
		}

		private void checkAuthValues()
		{
			switch (optionsAccessor.Value.AuthType)
			{
				case GenericAuthTypes.Bearer:
					if (String.IsNullOrEmpty(optionsAccessor.Value.BearerToken))
						throw new FormatException("The BearerToken field is empty");
					break;
				case GenericAuthTypes.Basic:
					if (String.IsNullOrEmpty(optionsAccessor.Value.Username))
						throw new FormatException("The Username field is empty");
					if (String.IsNullOrEmpty(optionsAccessor.Value.Password))
						throw new FormatException("The Password field is empty");
					break;
				case GenericAuthTypes.ApiKey:
					if (String.IsNullOrEmpty(optionsAccessor.Value.ApiKey))
						throw new FormatException("The ApiKey field is empty");
					break;
				// NoAuth and any other value need no credentials, so nothing is checked.
				default:
					break;
			}
		}

		/// <summary>
		/// The JsonProperty attributes fix the field names sent on the wire as lower-case "to" and
		/// "message".
		/// </summary>
		private class GenericPostRequest
		{
			[JsonProperty("to")]
			public string To { get; set; }

			[JsonProperty("message")]
			public string Message { get; set; }
		}
	}

}
