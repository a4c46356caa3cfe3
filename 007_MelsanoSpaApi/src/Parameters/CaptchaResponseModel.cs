using System;
using Newtonsoft.Json;

namespace Melsano.Spa.Api.Parameters
{
    /// <summary>
    /// The body a captcha provider (reCAPTCHA, hCaptcha, Turnstile) returns when a response token is verified.
    /// </summary>
    public class CaptchaResponseModel
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("challenge_ts")]
        public DateTimeOffset? ChallengeTimestamp { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("error-codes")]
        public string[] ErrorCodes { get; set; }
    }
}
