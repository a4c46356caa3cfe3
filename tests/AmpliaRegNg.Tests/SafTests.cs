using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace AmpliaRegNg.Tests;

// The anti-fraud (SAF) client factory the SAF jobs use: it refuses before any call when the service
// is off or lacks its endpoint and certificate.
public class SafTests
{
    [Theory]
    [InlineData(false, "https://saf.test/", ErrorCodes.Unavailable)]
    [InlineData(true, null, ErrorCodes.Unconfigured)]
    public void CreateClient_Refuses_WhenDisabledOrUnconfigured(bool enabled, string? endpoint, ErrorCodes expected)
    {
        var factory = new SafClientFactory(Options.Create(new SafConfig { Enabled = enabled, Endpoint = endpoint! }), NullLogger<SafClientFactory>.Instance);

        var ex = Assert.Throws<ApiException>(() => factory.CreateClient());

        Assert.Equal(expected, ex.ErrorCode);
    }
}
