/*
 * Checks a reCAPTCHA response token before a request is accepted, signalling failure by throwing
 * ApiException. Validation is skipped entirely when no reCAPTCHA site key is configured or when
 * the current user carries an agent id. Otherwise an empty token, the "--" marker and a token the
 * reCAPTCHA service reports as unsuccessful are each rejected with their own error code. Callers
 * await EnsureValidAsync and let the exception stop the request.
 */
using System;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Authentication;
using Melsano.AmpliaRegNg.Site.Classes;
using AspNetCore.ReCaptcha;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Authentication;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public class CaptchaValidator
    {
        /// <summary>
        /// A token equal to this marker is rejected with CaptchaRequired instead of being sent to
        /// the reCAPTCHA service.
        /// </summary>
        private const string Disabled = "--";

        private readonly ILogger<CaptchaValidator> logger;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IOptions<ReCaptchaSettings> recaptchaSettings;
        private readonly IReCaptchaService recaptchaService;

        public CaptchaValidator(
            ILogger<CaptchaValidator> logger,
            IHttpContextAccessor httpContextAccessor,
            IOptions<ReCaptchaSettings> recaptchaSettings,
            IReCaptchaService recaptchaService)
        {
            this.logger = logger;
            this.httpContextAccessor = httpContextAccessor;
            this.recaptchaSettings = recaptchaSettings;
            this.recaptchaService = recaptchaService;
        }

        public async Task EnsureValidAsync(string captcha)
        {
            // Don't validate in development or training environments
            // Or if the user is an agent
            if (string.IsNullOrEmpty(recaptchaSettings.Value.SiteKey) || httpContextAccessor.HttpContext.User.GetAgentId().HasValue)
            {
                return;
            }

            // The cheap local checks run first, so neither an empty token nor the marker ever
            // causes a call to the verification service.
            if (string.IsNullOrEmpty(captcha))
            {
                throw new ApiException(ErrorCodes.InvalidInputValue, "The captcha is empty");
            }

            if (captcha == Disabled)
            {
                throw new ApiException(ErrorCodes.CaptchaRequired, "Captcha is required");
            }

            // Only the Success flag decides the outcome; the returned score is logged but not
            // compared against any threshold here.
            var response = await recaptchaService.GetVerifyResponseAsync(captcha);
            if (!response.Success)
            {
                // The score, action, timestamp and hostname are logged to help diagnose
                // rejections; the captcha token itself is not logged.
                logger.LogWarning(EventIds.InvalidCaptcha, "Invalid captcha -- score: {CaptchaScore}, action: {CaptchaAction}, challenge_ts: {CaptchaChallengeTS}, hostname: {CaptchaHostname}", response.Score, response.Action, response.ChallengeTimestamp, response.Hostname);
                throw new ApiException(ErrorCodes.InvalidCaptcha, "Invalid captcha ");
            }
        }
    }
}
