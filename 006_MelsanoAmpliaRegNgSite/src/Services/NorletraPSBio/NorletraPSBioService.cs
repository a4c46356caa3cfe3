/*
 * Wraps a remote biometric HTTP service: for every call except the health check, a method gets a
 * bearer token from the authenticator, resolves a relative path against the configured endpoint,
 * and sends the request through the shared HttpClient. Request and response bodies are written to
 * debug logs only when sensitive-data logging is on. Typed methods then either deserialize the
 * JSON reply with the shared camelCase settings or log an error and throw ApiException on a
 * non-success status, while the byte-array EvaluateBiometricsAsync passes the upstream reply back
 * unchanged. GetOperationAsync chains the CPF existence check with a subject lookup to choose
 * between enrolling and validating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;

public class NorletraPSBioService : INorletraPSBioService
{

	/// <summary>
	/// Used both to serialize outgoing requests and to deserialize replies: null properties are
	/// left out, property names are camelCased (BodyParts is written as "bodyParts"), and enums
	/// travel as their member names rather than integers.
	/// </summary>
	public static readonly JsonSerializerSettings CamelSerializerSettings =
		new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
			ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
			Converters = new JsonConverter[]
			{
				new Newtonsoft.Json.Converters.StringEnumConverter()
			},
		};

	/// <summary>
	/// The endpoint and health-check path are read through config.Value on each call, not cached in
	/// this class.
	/// </summary>
	readonly IOptions<NorletraPSBioConfig> config;
	readonly System.Net.Http.HttpClient httpClient;
	readonly ILogger<NorletraPSBioService> logger;
	readonly IOptions<GeneralConfig> generalConfig;
	/// <summary>
	/// Awaited before building each authenticated request; the token is placed in a "Bearer"
	/// Authorization header.
	/// </summary>
	readonly INorletraPSBioAuthenticator norletraPSBioAuthenticator;

    public NorletraPSBioService(
		IOptions<NorletraPSBioConfig> config,
		System.Net.Http.HttpClient httpClient,
		ILogger<NorletraPSBioService> logger,
		IOptions<GeneralConfig> generalConfig,
		INorletraPSBioAuthenticator norletraPSBioAuthenticator
	)
	{
		this.config = config;
		this.httpClient = httpClient;
		this.logger = logger;
		this.generalConfig = generalConfig;
		this.norletraPSBioAuthenticator = norletraPSBioAuthenticator;
    }

	/// <summary>
	/// Raw pass-through: the caller's bytes and content type are forwarded as they are, and the
	/// upstream status code and body are returned without checking for success, so unlike the typed
	/// overload this one never throws ApiException for an error status.
	/// </summary>
	public async Task<ContentResult> EvaluateBiometricsAsync(byte[] request, string contentType)
	{
		var token = await norletraPSBioAuthenticator.GetTokenAsync();

		var requestUri = new System.Uri(config.Value.GetEndpointUri(), $"api/ar-universal/evaluate-biometrics");
		var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, requestUri)
		{
			Content = new System.Net.Http.ByteArrayContent(request)
		};
		// Content-Type is a content header, so it must go on Content.Headers; Add parses the
		// value, and a malformed content type throws before anything is sent.
		httpRequest.Content.Headers.Add("Content-Type", contentType);
		httpRequest.Headers.Add("Authorization", $"Bearer {token}");

		if (generalConfig.Value.EnableSensitiveDataLogging)
		{
			var requestString = System.Text.Encoding.UTF8.GetString(request);
			// The decoded text is serialized as a JSON string, so the log shows one escaped
			// literal: a body {"a":1} is logged as "{\"a\":1}", with newlines escaped as well.
			var requestJson = Newtonsoft.Json.JsonConvert.SerializeObject(requestString, CamelSerializerSettings);
			logger.LogDebug("Norletra PSBio evaluate biometrics request:\n{Request}", requestJson);
		}

		// No cancellation token is passed, so only the HttpClient's own timeout bounds this call.
		var httpResponse = await httpClient.SendAsync(httpRequest);

		var body = await httpResponse.Content.ReadAsStringAsync();
		if (generalConfig.Value.EnableSensitiveDataLogging)
		{
			logger.LogDebug("Norletra PSBio evaluate biometrics response:\n{Body}", body);
		}

		return new ContentResult
		{
			Content = body,
			ContentType = httpResponse.Content.Headers.ContentType?.MediaType,
			StatusCode = (int)httpResponse.StatusCode
		};
	}
	/// <summary>
	/// Each input element is copied into a fresh BodyPartData holding only Data, BodyPart and
	/// Status, so any other properties on the caller's objects are not sent; a null list throws
	/// from Select.
	/// </summary>
	public async Task<EvaluateBiometricsResponse> EvaluateBiometricsAsync(List<BodyPartData> bodyParts)
	{
		EvaluateBiometricsRequest request = new()
		{
			BodyParts = bodyParts.Select(bp => new BodyPartData()
			{
				Data = bp.Data,
				BodyPart = bp.BodyPart,
				Status = bp.Status
			}).ToList(),
		};

		var token = await norletraPSBioAuthenticator.GetTokenAsync();

		var requestText = JsonConvert.SerializeObject(request, CamelSerializerSettings);

		var requestUri = new System.Uri(config.Value.GetEndpointUri(), $"api/ar-universal/evaluate-biometrics");
		var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, requestUri)
		{
			Content = new System.Net.Http.StringContent(requestText, Encoding.UTF8, "application/json")
		};
		httpRequest.Headers.Add("Authorization", $"Bearer {token}");

		if (generalConfig.Value.EnableSensitiveDataLogging)
		{
			logger.LogDebug("Norletra PSBio evaluate biometrics request:\n{Request}", requestText);
		}

		var httpResponse = await httpClient.SendAsync(httpRequest);

		var responseBody = await httpResponse.Content.ReadAsStringAsync();
		if (generalConfig.Value.EnableSensitiveDataLogging)
		{
			logger.LogDebug("Norletra PSBio evaluate biometrics response:\n{Body}", responseBody);
		}

		// The status is checked only after the body has been read and debug-logged, so a failing
		// reply is still visible in debug logs. The error log includes the body regardless of the
		// sensitive-data setting.
		if (!httpResponse.IsSuccessStatusCode)
		{
			logger.LogError("Failed to evaluate biometrics. Http response {StatusCode}. Response body {ResponseBody}", httpResponse.StatusCode, responseBody);
			throw new ApiException(ErrorCodes.BiometricCollectorRelatedError, $"Failed to evaluate biometrics. Http response {httpResponse.StatusCode}");
		}

		// Newtonsoft returns null for an empty body, so callers can receive null even after a
		// success status.
		return JsonConvert.DeserializeObject<EvaluateBiometricsResponse>(responseBody, CamelSerializerSettings);
	}

	public async Task<CpfExistsWithSourceResponse> CpfExistsWithSourceAsync(string cpf)
	{
        var token = await norletraPSBioAuthenticator.GetTokenAsync();

        // The CPF is placed into the path exactly as given; the response's Result flag is what
        // GetOperationAsync uses to choose the operation.
        var requestUri = new System.Uri(config.Value.GetEndpointUri(), $"api/ar-universal/subjects/exist/{cpf}");
		var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, requestUri);
        httpRequest.Headers.Add("Authorization", $"Bearer {token}");

		if (generalConfig.Value.EnableSensitiveDataLogging)
		{
			// This is a GET request with no body, so only the CPF is logged here.
			logger.LogDebug("Norletra PSBio cpf exists with source sent to {Cpf}", cpf);
		}

		var httpResponse = await httpClient.SendAsync(httpRequest);

		var responseBody = await httpResponse.Content.ReadAsStringAsync();
        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio cpf ({Cpf}) exists with source response:\n{Body}", cpf, responseBody);
        }

        if (!httpResponse.IsSuccessStatusCode)
        {
            logger.LogError("Failed to check if cpf exists with source. Http response {StatusCode}. Response body {ResponseBody}", httpResponse.StatusCode, responseBody);
            throw new ApiException(ErrorCodes.BiometricCollectorRelatedError, $"Failed to check if cpf exists with source. Http response {httpResponse.StatusCode}");
        }

		return JsonConvert.DeserializeObject<CpfExistsWithSourceResponse>(responseBody, CamelSerializerSettings);
    }

	/// <summary>
	/// Returns the chosen operation together with the raw existence response, so the caller does
	/// not need to query the CPF again. An ApiException from the existence check propagates, but a
	/// failure while fetching biometrics does not.
	/// </summary>
	public async Task<(GetOperationResponse,CpfExistsWithSourceResponse)> GetOperationAsync(BrazilOrder order)
	{
		string cpf = order.TypedHolder.Cpf;
		var cpfExistsResponse = await CpfExistsWithSourceAsync(cpf);
		
		var operationTypeResult = cpfExistsResponse.Result;

		// Stays null only on the ENROLL path. On the VALIDATE path it is a list, which can be
		// empty either because the service returned none or because the lookup failed.
		List<BodyPartVerify> bodyPartsToVerify = null;
		BiometricCollectionOperationTypes type;
		if (operationTypeResult)
		{
            // For a known subject, the body parts already on record are fetched so the caller
            // knows which ones to verify against.
            type = BiometricCollectionOperationTypes.VALIDATE;
            try
            {
                var getBiometricsResponse = await getBiometricsAsync(cpf);
				bodyPartsToVerify = getBiometricsResponse.BodyParts;
            }
            catch(Exception e)
            {
                logger.LogWarning(e, "Failed to get biometrics for order {OrderId}", order.Id);
                bodyPartsToVerify = new();
            }			
        }
		else
		{
			type = BiometricCollectionOperationTypes.ENROLL;
		}

		var getOperationResponse = new GetOperationResponse()
		{
			Operation = type,
			BodyPartsToVerify = bodyPartsToVerify,
		};

		return (getOperationResponse, cpfExistsResponse);
	}

	/// <summary>
	/// Called only by GetOperationAsync. Its ApiException on an error status is caught there rather
	/// than reaching the caller.
	/// </summary>
	private async Task<GetBiometricsResponse> getBiometricsAsync(string cpf)
	{
		var token = await norletraPSBioAuthenticator.GetTokenAsync();

		var requestUri = new System.Uri(config.Value.GetEndpointUri(), $"api/ar-universal/subjects/{cpf}");
		var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, requestUri);
		httpRequest.Headers.Add("Authorization", $"Bearer {token}");

		if (generalConfig.Value.EnableSensitiveDataLogging)
		{
			logger.LogDebug("Norletra PSBio get biometrics of {Cpf}", cpf);
		}

		var httpResponse = await httpClient.SendAsync(httpRequest);

		var responseBody = await httpResponse.Content.ReadAsStringAsync();
		if (generalConfig.Value.EnableSensitiveDataLogging)
		{
			logger.LogDebug("Norletra PSBio get biometrics (cpf: {Cpf}) response:\n{Body}", cpf, responseBody);
		}

		if (!httpResponse.IsSuccessStatusCode)
		{
			logger.LogError("Failed to get biometrics. Http response {StatusCode}. Response body {ResponseBody}", httpResponse.StatusCode, responseBody);
			throw new ApiException(ErrorCodes.BiometricCollectorRelatedError, $"Failed to get biometrics. Http response {httpResponse.StatusCode}");
		}

		return JsonConvert.DeserializeObject<GetBiometricsResponse>(responseBody, CamelSerializerSettings);
	}
    /// <summary>
    /// Builds a TransactionRequest with the same body-part copy as VerifyAsync, plus the ICAO
    /// justification and the holder's CPF as Code, and POSTs it to the subjects collection. The
    /// query string in the relative path survives URI resolution.
    /// </summary>
    public async Task<EnrollResponse> EnrollAsync(BrazilOrder order, BiometricsData biometricsData)
	{
        TransactionRequest request = new()
        {
            BodyParts = biometricsData.BodyParts.Select(bp => new BodyPartData()
            {
                Data = bp.Data,
                BodyPart = bp.BodyPart,
                Status = bp.Status
            }).ToList(),
            IcaoJustification = biometricsData.IcaoJustification,
			Code = order.TypedHolder.Cpf
        };

        var token = await norletraPSBioAuthenticator.GetTokenAsync();

        var requestText = JsonConvert.SerializeObject(request, CamelSerializerSettings);

        var requestUri = new System.Uri(config.Value.GetEndpointUri(), $"api/ar-universal/subjects?async=false");
        var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, requestUri)
        {
            Content = new System.Net.Http.StringContent(requestText, Encoding.UTF8, "application/json")
        };
        httpRequest.Headers.Add("Authorization", $"Bearer {token}");

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio enroll request:\n{Request}", requestText);
        }

        var httpResponse = await httpClient.SendAsync(httpRequest);

        var responseBody = await httpResponse.Content.ReadAsStringAsync();
        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio enroll response:\n{Body}", responseBody);
        }

        if (!httpResponse.IsSuccessStatusCode)
        {
            // The order id is included in both the log and the exception so a failure can be
            // traced back to its order.
            logger.LogError("Failed to enroll order {OrderId}. Http response {StatusCode}. Response body {ResponseBody}", order.Id, httpResponse.StatusCode, responseBody);
            throw new ApiException(ErrorCodes.BiometricCollectorRelatedError, $"Failed to enroll order {order.Id}. Http response {httpResponse.StatusCode}");
        }

        return JsonConvert.DeserializeObject<EnrollResponse>(responseBody, CamelSerializerSettings);
    }
	/// <summary>
	/// Sends the same TransactionRequest as EnrollAsync; only the target path, the log text and the
	/// response type differ.
	/// </summary>
	public async Task<VerifyResponse> VerifyAsync(BrazilOrder order, BiometricsData biometricsData)
	{
        TransactionRequest request = new()
        {
            BodyParts = biometricsData.BodyParts.Select(bp => new BodyPartData()
            {
                Data = bp.Data,
                BodyPart = bp.BodyPart,
                Status = bp.Status
            }).ToList(),
            IcaoJustification = biometricsData.IcaoJustification,
			Code = order.TypedHolder.Cpf
        };

        var token = await norletraPSBioAuthenticator.GetTokenAsync();

        var requestText = JsonConvert.SerializeObject(request, CamelSerializerSettings);

        var requestUri = new System.Uri(config.Value.GetEndpointUri(), $"api/ar-universal/subjects/verify?async=false");
        var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, requestUri)
        {
            Content = new System.Net.Http.StringContent(requestText, Encoding.UTF8, "application/json")
        };
        httpRequest.Headers.Add("Authorization", $"Bearer {token}");

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio verify request:\n{Request}", requestText);
        }

        var httpResponse = await httpClient.SendAsync(httpRequest);

        var responseBody = await httpResponse.Content.ReadAsStringAsync();
        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio verify response:\n{Body}", responseBody);
        }

        if (!httpResponse.IsSuccessStatusCode)
        {
            logger.LogError("Failed to verify order {OrderId}. Http response {StatusCode}. Response body {ResponseBody}", order.Id, httpResponse.StatusCode, responseBody);
            throw new ApiException(ErrorCodes.BiometricCollectorRelatedError, $"Failed to verify order {order.Id}. Http response {httpResponse.StatusCode}");
        }

        return JsonConvert.DeserializeObject<VerifyResponse>(responseBody, CamelSerializerSettings);
    }

    /// <summary>
    /// Looks up a transaction by its tcn under the same ar-universal prefix and deserializes the
    /// status data, throwing ApiException on an error status.
    /// </summary>
    public async Task<BiometricTransactionStatusData> GetBiometricTransactionStatusAsync(string tcn)
    {
        var token = await norletraPSBioAuthenticator.GetTokenAsync();

        var requestUri = new System.Uri(config.Value.GetEndpointUri(), $"api/ar-universal/check-transaction-status/{tcn}");
        var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, requestUri);
        httpRequest.Headers.Add("Authorization", $"Bearer {token}");

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio get biometric transaction status of {Tcn}", tcn);
        }

        var httpResponse = await httpClient.SendAsync(httpRequest);

        var responseBody = await httpResponse.Content.ReadAsStringAsync();
        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio get biometric transaction status of {Tcn} response:\n{Body}", tcn, responseBody);
        }

        if (!httpResponse.IsSuccessStatusCode)
        {
            logger.LogError("Failed to get biometric transaction status. Http response {StatusCode}. Response body {ResponseBody}", httpResponse.StatusCode, responseBody);
            throw new ApiException(ErrorCodes.BiometricCollectorRelatedError, $"Failed to get biometric transaction status. Http response {httpResponse.StatusCode}");
        }

        return JsonConvert.DeserializeObject<BiometricTransactionStatusData>(responseBody, CamelSerializerSettings);
	}

    public async Task CancelTransactionAsync(string tcn)
    {
        var token = await norletraPSBioAuthenticator.GetTokenAsync();

        // Uses a DELETE request under the biometric-transactions prefix rather than ar-universal;
        // on success the reply body is only logged, never parsed.
        var requestUri = new System.Uri(config.Value.GetEndpointUri(), $"api/biometric-transactions/{tcn}/cancel-transaction");
        var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Delete, requestUri);
        httpRequest.Headers.Add("Authorization", $"Bearer {token}");

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio cancel transaction of {Tcn}", tcn);
        }

        var httpResponse = await httpClient.SendAsync(httpRequest);

        var responseBody = await httpResponse.Content.ReadAsStringAsync();
        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio cancel transaction of {Tcn} response:\n{Body}", tcn, responseBody);
        }

        if (!httpResponse.IsSuccessStatusCode)
        {
            logger.LogError("Failed to cancel transaction. Http response {StatusCode}. Response body {ResponseBody}", httpResponse.StatusCode, responseBody);
            throw new ApiException(ErrorCodes.BiometricCollectorRelatedError, $"Failed to cancel transaction. Http response {httpResponse.StatusCode}");
        }
    }

    /// <summary>
    /// Runs without a token and passes the cancellation token to both the send and the body read.
    /// Its debug logs are written whatever the sensitive-data setting is.
    /// </summary>
    public async Task EnsureHealthyAsync(System.Threading.CancellationToken ct)
	{
		var requestUri = new System.Uri(config.Value.GetEndpointUri(), config.Value.HealthCheckPath);
		var httpRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, requestUri);

		logger.LogDebug("Norletra PSBio health check on '{HealthCheckPath}'", config.Value.HealthCheckPath);
		var httpResponse = await httpClient.SendAsync(httpRequest, ct);

		var body = await httpResponse.Content.ReadAsStringAsync(ct);
		logger.LogDebug("Norletra PSBio health check resulted in status code {StatusCode} with response:\n{Body}", httpResponse.StatusCode, body);

		// The body is read and logged first so a failing check is still recorded. The failure then
		// surfaces as HttpRequestException rather than ApiException.
		httpResponse.EnsureSuccessStatusCode();
	}
}
