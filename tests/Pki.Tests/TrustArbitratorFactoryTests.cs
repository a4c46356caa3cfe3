/*
 * Checks TrustArbitratorFactory's JSON documents: Serialize and Decode round-trip the list of
 * standard PKIs and the trusted roots, and Create refuses both roots given in a document, under
 * the licence check, and a standard PKI it has no roots for.
 */
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;

namespace Pki.Tests;

/// <summary>
/// 064: trust arbitrator documents.
/// </summary>
public class TrustArbitratorFactoryTests
{
    [Fact]
    public void DocumentRoundTrips()
    {
        var json = TrustArbitratorFactory.Serialize(new[] { JsonStandardPkis.Brazil, JsonStandardPkis.Italy }, new List<string> { "AAEC" });
        var (pkis, roots) = TrustArbitratorFactory.Decode(json);
        Assert.Equal(new[] { JsonStandardPkis.Brazil, JsonStandardPkis.Italy }, pkis);
        Assert.Equal(new[] { "AAEC" }, roots);
        // Serialize writes this fixed Version value into every document.
        Assert.Contains("\"Version\":\"2019-05-09\"", json);
    }

    [Fact]
    public void RootsOfADocumentAreCertificatesUnderTheLicence()
    {
        var (_, der) = TestCertificates.SelfSigned();
        var json = "{\"Version\":\"2022-07-21\",\"StandardPkis\":[],\"TrustedRoots\":[\"" + Convert.ToBase64String(der) + "\"]}";
        Assert.Throws<LicenseException>(() => TrustArbitratorFactory.Create(json));
    }

    [Fact]
    public void StandardPkiWithoutRootsInTheSdkIsRefused()
    {
        // The Peru value exists in JsonStandardPkis, yet Create throws NotSupportedException for
        // it.
        Assert.Throws<NotSupportedException>(() => TrustArbitratorFactory.Create(JsonStandardPkis.Peru));
    }
}
