/*
 * Checks API contract pieces that need no host: the QR code parser for certificate issue codes,
 * the country and URL validation attributes, and enum members and codes that must keep their
 * stored values.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.QRCodes;

namespace Amplia.Tests;

public class ApiContractTests
{
    [Fact]
    public void IssueQRCodeGivesEndpointAndSecret()
    {
        var data = (CertificateIssueQRCodeData)new QRCodeParser().Parse("https://w.issuer-portal.example/ic/1/AbC123");

        // The endpoint is not the QR code's own host: the parser maps the w. host to the ca. host
        // of the same domain.
        Assert.Equal(new Uri("https://ca.issuer-portal.example/"), data.Endpoint);
        Assert.Equal("AbC123", data.Secret);
        // Type version 0 is only rejected by TryParse, while version 2 makes Parse throw the
        // unsupported-version exception.
        Assert.False(new QRCodeParser().TryParse("https://x.test/ic/0/abc", out _));
        Assert.Throws<QRCodeTypeVersionNotSupportedException>(() => new QRCodeParser().Parse("https://x.test/ic/2/abc"));
    }

    private class Holder
    {
        [CountryCode] public string Country { get; set; }
        [AbsoluteHypertextUrl] public string Url { get; set; }
    }

    [Theory]
    [InlineData("BR", "https://a.test/x", true)]
    [InlineData(null, null, true)]
    [InlineData("XX", null, false)]
    [InlineData("br", null, false)]
    [InlineData(null, "ftp://a.test/", false)]
    public void CountryAndUrlAttributes(string country, string url, bool valid)
    {
        var h = new Holder { Country = country, Url = url };
        // The final true is needed: with validateAllProperties false, Validator checks only
        // Required attributes, and every row would pass.
        Assert.Equal(valid, Validator.TryValidateObject(h, new ValidationContext(h), null, true));
    }

    [Fact]
    public void NamesOfOtherVersionsKeepTheStoredValues()
    {
        // Two member names that are kept as equal values, so stored numbers read the same under
        // either name.
        Assert.Equal((int)CertificateFormats.Ssl, (int)CertificateFormats.SSL);
        Assert.Equal(OrderStatus.Issued, OrderStatus.Finished);
        var code = typeof(EventTypes).GetField(nameof(EventTypes.CaRevoked)).GetCustomAttributes(typeof(Melsano.DataAnnotations.CodeAttribute), false).Cast<Melsano.DataAnnotations.CodeAttribute>().Single().Code;
        Assert.Equal("CAC_R", code);
    }
}
