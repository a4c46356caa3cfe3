/*
 * Extension methods that add third-party or framework sources to the Content Security Policy held
 * in a HeaderPolicySetOptions, for captcha widgets, Google Fonts, Google Analytics, a GrantId
 * endpoint and nonce-based Angular pages. Each method changes the options object passed in and
 * returns nothing, so several can be called one after another on the same options while a policy
 * set is being built.
 */
using Melsano.Commons.SecurityHeaders.Configuration;

namespace Melsano.Commons.SecurityHeaders.Configuration;

/// <summary>
/// Some extensions methods for the standard <see cref="HeaderPolicySetOptions"/> class.
/// </summary>
public static class EngineHeaderPolicySetOptionsExtensions
{
    public static void AddRecaptcha(this HeaderPolicySetOptions cspOptions)
    {
        var recaptchaOrigins = new List<string>
        {
            "https://www.google.com/recaptcha/",
            "https://www.gstatic.com/recaptcha/"
        };

        cspOptions.Csp.ScriptSrc.From(recaptchaOrigins);
        cspOptions.Csp.FrameSrc.From(recaptchaOrigins);
        cspOptions.Csp.ConnectSrc.From(recaptchaOrigins);
    }

    public static void AddTurnstile(this HeaderPolicySetOptions cspOptions)
    {
        var turnstileOrigin = "https://challenges.cloudflare.com";

        cspOptions.Csp.ScriptSrc.From(turnstileOrigin);
        cspOptions.Csp.FrameSrc.From(turnstileOrigin);
    }

    public static void AddHCaptcha(this HeaderPolicySetOptions cspOptions)
    {
        var hCaptchaOrigins = new List<string>
        {
            "https://hcaptcha.com",
            "https://*.hcaptcha.com"
        };

        cspOptions.Csp.ScriptSrc.From(hCaptchaOrigins);
        cspOptions.Csp.FrameSrc.From(hCaptchaOrigins);
        cspOptions.Csp.StyleSrc.From(hCaptchaOrigins);
        cspOptions.Csp.ConnectSrc.From(hCaptchaOrigins);
    }

    public static void AddAngularMinimal(this HeaderPolicySetOptions options)
    {
        options.Csp.GeneralSrc.Self();
        options.Csp.ScriptSrc.WithNonce();
        options.Csp.StyleSrc.WithNonce();
    }

    public static void AddGoogleFonts(this HeaderPolicySetOptions options)
    {
        options.Csp.FontSrc.From("fonts.gstatic.com");
        options.Csp.StyleSrc.From("fonts.googleapis.com");
    }

    /// <summary>
    /// The same url is allowed both as a frame source and as a connect source; X-Frame-Options is
    /// also set to SameOrigin, so a page using this policy can itself be framed only by its own
    /// origin.
    /// </summary>
    public static void AddGrantId(this HeaderPolicySetOptions options, string url)
    {
        options.Csp.FrameSrc.From(url);
        options.Csp.ConnectSrc.From(url);
        options.XFrameOptions.SameOrigin();
    }

    public static void AddGoogleAnalytics(this HeaderPolicySetOptions options)
    {
        // The hash lets through one inline script whose SHA-256 digest matches it; it is the same
        // string as EngineConstants.FrontendInlineSnippetHashes.GoogleAnalytics, and any change to
        // that snippet changes its digest.
        options.Csp.ScriptSrc.From(["https://www.google-analytics.com", "https://www.googletagmanager.com"])
            .WithHash256("3BQec/z+Tkls8dSzEO8nCVMvokF1p0nttOFUQG0W/ZY=");
        options.Csp.ImgSrc.From("https://www.google-analytics.com");
        options.Csp.ConnectSrc.From("https://www.google-analytics.com");
    }
}
