/*
 * Checks that a request comes from a person or a genuine app. A non-empty X-Captcha-Token header
 * is validated as a captcha; without one, the request's App Check token is validated instead.
 */
using Melsano.Psc.Site.Business;
using Microsoft.AspNetCore.Http;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Services
{
    public class HumanUserValidator
    {
        private readonly AppCheckService appCheckService;
        private readonly CaptchaValidator captchaValidator;

        public HumanUserValidator(AppCheckService appCheckService, CaptchaValidator captchaValidator)
        {
            this.appCheckService = appCheckService;
            this.captchaValidator = captchaValidator;
        }

        /// <summary>
        /// Returns null on the captcha path and the App Check JWT otherwise, so callers cannot
        /// count on a token. Once a non-empty captcha header is present, App Check is never
        /// consulted, whatever the captcha outcome.
        /// </summary>
        public async Task<JwtSecurityToken> EnsureAsync(HttpRequest request)
        {
            if (request.Headers.TryGetValue("X-Captcha-Token", out var captchaToken) && !string.IsNullOrEmpty(captchaToken))
            {
                await captchaValidator.EnsureValidAsync(captchaToken);
                return null;
            }

            // fallback to app check
            return await appCheckService.EnsureValidAppCheckTokenAsync(request);
        }
    }
}
