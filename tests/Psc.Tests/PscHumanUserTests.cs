/*
 * Builds the human-user validator directly from the real App Check service and captcha validator,
 * each configured only through options. It calls EnsureAsync on a bare request that carries a
 * captcha header only when a token is given. With neither check configured the validator returns
 * null. Once one is configured, a request without that check's proof is refused with that check's
 * error code.
 */
using AspNetCore.ReCaptcha;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Error;
using Melsano.Psc.Site.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Psc.Tests;

/// <summary>
/// Registration, login and issuance first make sure a person is calling (031 HumanUserValidator): a
/// captcha header when one is sent, otherwise Firebase App Check; each is off until configured.
/// </summary>
public class PscHumanUserTests
{
    private static HumanUserValidator validator(string? captchaSiteKey, string? firebaseProject)
    {
        var sp = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider();
        var exception = new ExceptionBuilder(sp.GetRequiredService<IStringLocalizer<ErrorModelResource>>());
        return new HumanUserValidator(
            new AppCheckService(NullLogger<AppCheckService>.Instance, new HttpClient(), Options.Create(new FirebaseConfig { ProjectNumber = firebaseProject }), exception),
            new CaptchaValidator(sp, NullLogger<CaptchaValidator>.Instance, Options.Create(new ReCaptchaSettings { SiteKey = captchaSiteKey })));
    }

    private static HttpRequest request(string? captcha)
    {
        var context = new DefaultHttpContext();
        // A null token leaves the header out, which is the case App Check then has to judge.
        if (captcha != null) context.Request.Headers["X-Captcha-Token"] = captcha;
        return context.Request;
    }

    [Fact]
    public async Task NothingIsAskedWhileCaptchaAndAppCheckAreOff()
    {
        Assert.Null(await validator(null, null).EnsureAsync(request(null)));
        // While both checks are off, a token is ignored as well.
        Assert.Null(await validator(null, null).EnsureAsync(request("--")));
    }

    [Fact]
    public async Task ConfiguredChecksRefuseCallsWithoutProof()
    {
        // With a site key set, the unusable token -- is rejected as MissingCaptcha.
        var ex = await Assert.ThrowsAsync<ApiException>(() => validator("site-key", null).EnsureAsync(request("--")));
        Assert.Equal(ErrorCodes.MissingCaptcha, ex.ErrorCode);
        ex = await Assert.ThrowsAsync<ApiException>(() => validator(null, "42").EnsureAsync(request(null)));
        Assert.Equal(ErrorCodes.InvalidAppCheckProtocol, ex.ErrorCode);
    }
}
