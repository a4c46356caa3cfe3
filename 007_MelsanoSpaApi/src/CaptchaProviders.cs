namespace Melsano.Spa.Api
{
    /// <summary>
    /// There are no explicit values, so Recaptcha is 0 and inserting or reordering members
    /// renumbers them.
    /// </summary>
    public enum CaptchaProviders
    {
        Recaptcha,
        HCaptcha,
        Turnstile,

        // The engine's names for the same providers.
        GoogleReCaptcha = Recaptcha,
        CloudFlareTurnstile = Turnstile,
    }
}
