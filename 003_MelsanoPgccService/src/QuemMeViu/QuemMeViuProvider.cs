/*
 * Calls the QuemMeViu API to get a consent query hash, while registering consent and reading
 * status return faulted tasks. GetHashAsync validates options and request, then sends a JSON POST
 * with an API key header through the injected HttpClient. It turns HTTP, parse and business-status
 * failures into PgccServiceProviderException, with document numbers masked. The provider disposes
 * its HttpClient when disposed.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace Melsano.PgccService.QuemMeViu
{
	/// <summary>
	/// QuemMeViu provider implementation
	/// </summary>
	internal sealed class QuemMeViuProvider : IPgccServiceProvider
	{
		public QuemMeViuProvider(QuemMeViuOptions options, HttpClient httpClient)
		{
			this.httpClient = httpClient;
			this.options = options;
		}


		public const String ProviderType = "QuemMeViu";


		public String Type => ProviderType;


		public void Dispose()
		{
			this.httpClient.Dispose();
		}


		public async Task<GetHashResult> GetHashAsync(GetHashRequest request, CancellationToken cancellationToken = default)
		{
			// The checks run in a fixed order, and the first missing value throws FormatException
			// before any network call.
			this.options.ValidateEndpoint();

			if (String.IsNullOrWhiteSpace(this.options.ApiKey))
			{
				throw new FormatException($"The {nameof(QuemMeViuOptions.ApiKey)} field is required");
			}

			if (String.IsNullOrWhiteSpace(request.Cpf))
			{
				throw new FormatException($"The {nameof(GetHashRequest.Cpf)} field is required");
			}

			if (String.IsNullOrWhiteSpace(this.options.DataProviderCnpj))
			{
				throw new FormatException($"The {nameof(QuemMeViuOptions.DataProviderCnpj)} field is required");
			}

			if (String.IsNullOrWhiteSpace(request.UseCaseId))
			{
				throw new FormatException($"The {nameof(GetHashRequest.UseCaseId)} field is required");
			}

			// A CNPJ for the consenting party is demanded only for indirect users.
			if (request.UserType == UserTypes.Indirect && String.IsNullOrWhiteSpace(request.AnuenteCnpj))
			{
				throw new FormatException($"The {nameof(GetHashRequest.AnuenteCnpj)} field is required when {nameof(GetHashRequest.UserType)} is {nameof(UserTypes.Indirect)}");
			}


			// Document numbers are trimmed and stripped of punctuation. For direct users
			// AnuenteCnpj is sent as an empty string rather than omitted.
			var requestBody = new ConsentimentoHashCienciaDto()
			{
				SubjectType = SubjectsTypes.Individual,
				CpfCnpj = PgccServiceUtil.RemovePunctuation(request.Cpf.Trim()),
				UserType = request.UserType,
				AnuenteCnpj = request.UserType == UserTypes.Indirect ? PgccServiceUtil.RemovePunctuation(request.AnuenteCnpj.Trim()) : "",
				DataProviderCnpj = PgccServiceUtil.RemovePunctuation(this.options.DataProviderCnpj.Trim()),
				UseCaseId = request.UseCaseId,
				ConsentId = request.ConsentId
			};

			// The options' CreateRequest helper resolves the relative route, and the header
			// carries the configured key.
			var requestMessage = this.options
				.CreateRequest(HttpMethod.Post, ConsentRoute)
				.AddHeader("Api-Key", this.options.ApiKey)
				.WithJsonContent(requestBody);

			using (requestMessage)
			{
				var httpResponse = await this.httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);

				using (httpResponse)
				{
					// The body is read before the status check so that its error text can go into
					// the exception.
					var responseBody = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

					var statusCodeValue = (int)httpResponse.StatusCode;

					if (!httpResponse.IsSuccessStatusCode)
					{
						// GetApiErrorMessage masks digit runs of 11 or more, so full document
						// numbers in the body do not reach the message.
						throw new PgccServiceProviderException($"Error getting hash (HTTP {statusCodeValue}): {PgccServiceUtil.GetApiErrorMessage(responseBody)}");
					}


					ConsentimentoHashCienciaResponseDto response;

					try
					{
						response = PgccServiceUtil.DeserializeJson<ConsentimentoHashCienciaResponseDto>(responseBody);
					}
					catch (JsonException e)
					{
						// Only the exception's type name is included, not the body text.
						throw new PgccServiceProviderException($"Error getting hash - response could not be parsed (HTTP {statusCodeValue}, {e.GetType().Name})");
					}

					// A null response, from a body of "null", fails the first test, which
					// short-circuits before response is dereferenced. Success needs status "01"
					// plus a non-blank id and hash.
					if (response?.Status != SuccessStatus || String.IsNullOrWhiteSpace(response.QueryHash) || String.IsNullOrWhiteSpace(response.Id))
					{
						throw new PgccServiceProviderException($"Error getting hash (HTTP {statusCodeValue}, status '{PgccServiceUtil.MaskDocuments(response?.Status)}', critica '{PgccServiceUtil.MaskDocuments(response?.Critique)}')");
					}


					return new GetHashResult(response.Id, response.QueryHash);
				}
			}
		}


		public Task<RegisterConsentResult> RegisterConsentAsync(RegisterConsentRequest request, CancellationToken cancellationToken = default)
		{
			// Returning a faulted task means the NotSupportedException surfaces when the task is
			// awaited, not at the call.
			return Task.FromException<RegisterConsentResult>(
				new NotSupportedException($"The {ProviderType} provider does not support registering consent")
			);
		}


		public Task<GetConsentStatusResult> GetConsentStatusAsync(GetConsentStatusRequest request, CancellationToken cancellationToken = default)
		{
			return Task.FromException<GetConsentStatusResult>(
				new NotSupportedException($"The {ProviderType} provider does not support getting a consent's status")
			);
		}


		private const String ConsentRoute = "consentimentos-ciencias";
		private const String SuccessStatus = "01";
		private readonly QuemMeViuOptions options;
		private readonly HttpClient httpClient;
	}
}
