/*
 * Checks a client-supplied reCAPTCHA token before an operation proceeds. An empty configured
 * SiteKey turns checking off and every token passes. Otherwise the Disabled marker is rejected as
 * missing, and any other token is verified through an IReCaptchaService resolved from a fresh
 * scope. A failed verification is logged with the response's score, action, timestamp and
 * hostname, then reported as InvalidCaptcha.
 */
using AspNetCore.ReCaptcha;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Classes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Business;

public class CaptchaValidator
{
    /// <summary>
    /// Marker value a client sends in place of a token; while a SiteKey is configured it counts as
    /// a missing captcha.
    /// </summary>
    private const string Disabled = "--";
    private readonly IServiceProvider serviceProvider;
    private readonly ILogger<CaptchaValidator> logger;
    private readonly IOptions<ReCaptchaSettings> recaptchaSettings;

    public CaptchaValidator(
        IServiceProvider serviceProvider,
        ILogger<CaptchaValidator> logger,
        IOptions<ReCaptchaSettings> recaptchaSettings)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
        this.recaptchaSettings = recaptchaSettings;
    }

    public async Task EnsureValidAsync(string captcha)
    {
        if (string.IsNullOrEmpty(recaptchaSettings.Value.SiteKey))
            return;

        if (captcha == Disabled)
            throw new ApiException(ErrorCodes.MissingCaptcha, "Captcha is required");

        // The scope is disposed when the method returns, so scoped services can be resolved from
        // this object and released per call.
        using var scope = serviceProvider.CreateScope();
        var response = await scope.ServiceProvider.GetRequiredService<IReCaptchaService>().GetVerifyResponseAsync(captcha);

        if (!response.Success)
        {
            logger.LogWarning(
                EventIds.InvalidCaptcha,
                "Invalid captcha -- score: {CaptchaScore}, action: {CaptchaAction}, challenge_ts: {CaptchaChallengeTS}, hostname: {CaptchaHostname}",
                response.Score,
                response.Action,
                response.ChallengeTimestamp,
                response.Hostname);

            throw new ApiException(ErrorCodes.InvalidCaptcha, "Invalid captcha");
        }
    }
}
