/*
 * Verifies captcha answers with a provider's siteverify endpoint and checks captcha tickets.
 * Failures become ApiExceptions whose common error codes are cast to the caller's TErrorCodes.
 * EnsureValidResponseAsync first applies the Required setting, an optional bypass for
 * authenticated requests and checks for blank answers. Only then does it call VerifyResponseAsync,
 * which posts the secret, the answer and the client IP as a form and maps the JSON reply.
 * EnsureValidTicket reads the X-Captcha-Ticket header and validates it with the ticket provider.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Parameters;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Spa.Engine.Services;

public class CaptchaService<TErrorCodes> : ICaptchaService
{
	private readonly IHttpClientFactory httpClientFactory;
	private readonly IOptionsSnapshot<CaptchaOptions> captchaOptions;
	private readonly ILogger<CaptchaService<TErrorCodes>> logger;
	private readonly IHttpContextAccessor httpContextAccessor;
	private readonly ICaptchaTicketProvider ticketProvider;

	public CaptchaService(IHttpClientFactory httpClientFactory, IOptionsSnapshot<CaptchaOptions> captchaOptions, ILogger<CaptchaService<TErrorCodes>> logger, IHttpContextAccessor httpContextAccessor, ICaptchaTicketProvider ticketProvider)
	{
		this.httpClientFactory = httpClientFactory;
		this.captchaOptions = captchaOptions;
		this.logger = logger;
		this.httpContextAccessor = httpContextAccessor;
		this.ticketProvider = ticketProvider;
	}

	public async Task EnsureValidResponseAsync(string captchaResponse, bool bypassIfAuthenticated = false, CancellationToken cancellationToken = default)
	{
		if (!captchaOptions.Value.Required)
		{
			logger.LogDebug("Bypassing captcha verification because captcha is not required");
			return;
		}
		// A missing HttpContext counts as unauthenticated, so no bypass takes place.
		if (bypassIfAuthenticated && (httpContextAccessor.HttpContext?.HasAgent() ?? false))
		{
			logger.LogDebug("Bypassing captcha verification because request is authenticated");
			return;
		}
		if (string.IsNullOrEmpty(captchaResponse))
		{
			throw new ApiException<TErrorCodes>(EnumConversion.Cast<TErrorCodes>(CommonErrorCodes.CaptchaResponseParameterRequired), "Captcha is required (response is blank)");
		}
		// The frontend sends "--" when it acts as if captcha were off. It is rejected as a missing
		// answer and never reaches the provider.
		if (captchaResponse == "--")
		{
			throw new ApiException<TErrorCodes>(EnumConversion.Cast<TErrorCodes>(CommonErrorCodes.CaptchaResponseParameterRequired), "Captcha is required (response indicates frontend acted as if captcha was disabled)");
		}

		var captchaResult = await VerifyResponseAsync(captchaResponse, cancellationToken);
		if (!captchaResult.Success)
		{
			logger.LogWarning("Invalid captcha -- challenge_ts: {CaptchaChallengeTS}, hostname: {CaptchaHostname}", captchaResult.ChallengeTimestamp, captchaResult.Hostname);
			throw new ApiException<TErrorCodes>(EnumConversion.Cast<TErrorCodes>(CommonErrorCodes.CaptchaResponseInvalid), $"The given captcha response is invalid");
		}
	}

	public async Task<CaptchaResult> VerifyResponseAsync(string captchaResponse, CancellationToken cancellationToken = default)
	{
		// Enabled and Required are separate settings. A required check that reaches this point
		// with captcha disabled throws here.
		if (!captchaOptions.Value.Enabled)
		{
			throw new ApiException<TErrorCodes>(EnumConversion.Cast<TErrorCodes>(CommonErrorCodes.CaptchaDisabledButExpected), "Captcha is currently disabled in this application");
		}

		ArgumentNullException.ThrowIfNull(captchaResponse);

		var http = httpClientFactory.CreateClient("CaptchaService");
		var content = new FormUrlEncodedContent(new Dictionary<string, string>
		{
			["secret"] = captchaOptions.Value.SecretKey,
			["response"] = captchaResponse,
			["remoteip"] = httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? string.Empty
		});
		var r = await http.PostAsync(getUrl(), content, cancellationToken);
		var stringResult = await r.Content.ReadAsStringAsync(cancellationToken);
		logger.LogDebug("Captcha response: {StringResult}", stringResult);

		CaptchaResponseModel responseModel;
		try
		{
			responseModel = JsonConvert.DeserializeObject<CaptchaResponseModel>(stringResult);
		}
		catch (Exception ex)
		{
			// The raw body is kept in the message, so a malformed provider reply can be diagnosed.
			throw new FormatException($"Error deserializing captcha response: '{stringResult}'", ex);
		}

		// IsEnabled avoids joining the codes when warnings would be discarded anyway.
		if (responseModel.ErrorCodes?.Length > 0 && logger.IsEnabled(LogLevel.Warning))
		{
			logger.LogWarning("Captcha error codes: {ErrorCodes}", string.Join(", ", responseModel.ErrorCodes));
		}

		// A reply without challenge_ts yields default(DateTimeOffset) rather than null.
		return new CaptchaResult(responseModel.Success, responseModel.ChallengeTimestamp ?? default, responseModel.Hostname, responseModel.ErrorCodes);
	}

	public string? EnsureValidTicket()
	{
		if (!captchaOptions.Value.Required)
		{
			logger.LogDebug("Bypassing captcha ticket verification because captcha is not required");
			return null;
		}

		if (!httpContextAccessor.GetRequiredHttpContext().Request.Headers.TryGetValue("X-Captcha-Ticket", out var ticketHeaderValue))
		{
			throw new ApiException<TErrorCodes>(EnumConversion.Cast<TErrorCodes>(CommonErrorCodes.CaptchaTicketNotFound), "The captcha ticket header is missing (X-Captcha-Ticket)");
		}

		// Only the first header value is used. An empty value is rejected before the ticket
		// provider sees it.
		var ticket = ticketHeaderValue[0]!;
		if (string.IsNullOrEmpty(ticket))
		{
			throw new ApiException<TErrorCodes>(EnumConversion.Cast<TErrorCodes>(CommonErrorCodes.CaptchaTicketEmpty), "The captcha ticket header is empty");
		}
		else if (!ticketProvider.Validate(ticket))
		{
			throw new ApiException<TErrorCodes>(EnumConversion.Cast<TErrorCodes>(CommonErrorCodes.CaptchaTicketInvalid), "Invalid captcha ticket");
		}
		else
		{
			return ticket;
		}
	}

	private string getUrl()
	{
		// An explicit Endpoint overrides the provider's default URL. An unknown provider without
		// an Endpoint throws NotImplementedException.
		if (!string.IsNullOrWhiteSpace(captchaOptions.Value.Endpoint))
		{
			return captchaOptions.Value.Endpoint;
		}
		return captchaOptions.Value.Provider switch
		{
			CaptchaProviders.GoogleReCaptcha => "https://www.google.com/recaptcha/api/siteverify",
			CaptchaProviders.HCaptcha => "https://api.hcaptcha.com/siteverify",
			CaptchaProviders.CloudFlareTurnstile => "https://challenges.cloudflare.com/turnstile/v0/siteverify",
			_ => throw new NotImplementedException(),
		};
	}

	/// <summary>
	/// The JsonProperty names bind the siteverify reply fields, so "error-codes" lands in
	/// ErrorCodes and "challenge_ts" in ChallengeTimestamp.
	/// </summary>
	private sealed record CaptchaResponseModel([property: JsonProperty("success")] bool Success, [property: JsonProperty("challenge_ts")] DateTimeOffset? ChallengeTimestamp, [property: JsonProperty("hostname")] string Hostname, [property: JsonProperty("error-codes")] string[] ErrorCodes);
}
