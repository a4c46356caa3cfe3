/*
 * Calls the CaldaVio HTTP API. Each public method posts one request object as JSON to a route from
 * ApiConstants.Routes and maps the JSON reply to a response type. Every call goes through the
 * generic postAsync, which builds the absolute URL from the configured EndpointUri. It logs both
 * bodies at debug level only when EnableSensitiveDataLogging is on. It throws on a non-success
 * HTTP status and, unless told not to, on a body Code other than Success.
 * GetCertificateDetailsAsync alone skips the body check, so its caller gets failing codes back and
 * must read Code and Message itself.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class CaldaVioClient
	{
		private readonly HttpClient httpClient;
		private readonly Microsoft.Extensions.Logging.ILogger<CaldaVioClient> logger;
		private readonly Microsoft.Extensions.Options.IOptions<CaldaVioOptions> options;
		private readonly Microsoft.Extensions.Options.IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig;


		public CaldaVioClient(HttpClient httpClient,
			Microsoft.Extensions.Logging.ILogger<CaldaVioClient> logger,
			Microsoft.Extensions.Options.IOptions<CaldaVioOptions> options,
			Microsoft.Extensions.Options.IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig)
		{
			this.httpClient = httpClient;
			this.logger = logger;
			this.options = options;
			this.generalConfig = generalConfig;
		}


		public Task<GetCertificateDetailsResponse> GetCertificateDetailsAsync(GetCertificateDetailsRequest request)
		{
			return postAsync<GetCertificateDetailsRequest, GetCertificateDetailsResponse>(ApiConstants.Routes.GetCertificateDetails, request, checkResponseCode: false);
		}


		public Task SetKeyPairAsync(SetKeyPairRequest request)
		{
			return postAsync(ApiConstants.Routes.SetKeyPair, request);
		}


		public Task<GetTermoResponse> GetTermoAsync(GetTermoRequest request)
		{
			return postAsync<GetTermoRequest, GetTermoResponse>(ApiConstants.Routes.GetTermo, request);
		}


		public Task<GetCertificateResponse> GetCertificateAsync(GetCertificateRequest request)
		{
			return postAsync<GetCertificateRequest, GetCertificateResponse>(ApiConstants.Routes.GetCertificate, request);
		}


		public Task SetCertificateStatusAsync(SetCertificateStatusRequest request)
		{
			return this.postAsync(ApiConstants.Routes.SetCertificateStatus, request);
		}


		/// <summary>
		/// Deserializes into BaseResponse and discards it, so callers see only completion or an
		/// exception.
		/// </summary>
		private Task postAsync<TRequest>(string url, TRequest request, bool checkResponseCode = true)
		{
			return this.postAsync<TRequest, BaseResponse>(url, request, checkResponseCode);
		}


		private async Task<TResponse> postAsync<TRequest, TResponse>(string url, TRequest request, bool checkResponseCode = true)
			where TResponse : BaseResponse
		{
			// Relative resolution means the route replaces the last path segment of EndpointUri
			// unless that URI ends in "/".
			string fullUrl = new Uri(this.options.Value.EndpointUri, url).AbsoluteUri;
			string requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(request);

			if (this.generalConfig.Value.EnableSensitiveDataLogging)
			{
				this.logger.LogDebug("Request body being sent to '{url}':\n{body}", fullUrl, requestBody);
			}

			var httpRequest = new HttpRequestMessage(HttpMethod.Post, fullUrl)
			{
				Content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json")
			};

			var httpResponse = await this.httpClient.SendAsync(httpRequest);
			// A non-2xx status throws HttpRequestException before the body is read, so any JSON
			// error body on such a status is never parsed.
			httpResponse.EnsureSuccessStatusCode();

			string responseReadString = await httpResponse.Content.ReadAsStringAsync();

			if (this.generalConfig.Value.EnableSensitiveDataLogging)
			{
				this.logger.LogDebug("Response body received from '{url}':\n{body}", fullUrl, responseReadString);
			}

			// JSON fields that are missing keep their defaults, so a reply without "code" reads as
			// 0 and fails the check below.
			var result = Newtonsoft.Json.JsonConvert.DeserializeObject<TResponse>(responseReadString);

			if (checkResponseCode)
			{
				this.ensureSuccessResponse(result);
			}

			return result;
		}


		private void ensureSuccessResponse(BaseResponse response)
		{
			// For example, Code 0 with Message "x" throws a plain Exception reading "CaldaVio API
			// returned response code 0: 'x'".
			if (response.Code != ApiConstants.ResponseCodes.Success)
			{
				throw new Exception($"CaldaVio API returned response code {response.Code}: '{response.Message}'");
			}
		}
	}
}
