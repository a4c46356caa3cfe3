using Melsano.WebPki.CommonApi;

namespace WebPki.Tests;

/// <summary>
/// The domain rules of the Web PKI licence check (033's CommonUtil): the licence names domains,
/// ".domain" suffixes and "!ip4:" subnets; localhost needs no licence.
/// </summary>
public class DomainPatternTests
{
    [Theory]
    [InlineData("app.example.com", "app.example.com", true)]
    [InlineData("a.b.example.com", ".example.com", true)]
    [InlineData("example.com", ".example.com", false)]
    [InlineData("10.1.2.3", "!ip4:10.1.0.0/16", true)]
    [InlineData("10.2.2.3", "!ip4:10.1.0.0/16", false)]
    public void DomainPatternOfTheLicence(string domain, string pattern, bool matches)
    {
        Assert.Equal(matches, CommonUtil.CheckDomainPattern(domain, pattern));
    }

    [Theory]
    [InlineData("localhost", true)]
    [InlineData("127.0.0.1", true)]
    [InlineData("app.example.com", false)]
    public void LocalhostNeedsNoLicence(string domain, bool isLocalhost)
    {
        Assert.Equal(isLocalhost, CommonUtil.CheckIsLocalhostDomain(domain));
    }
}
