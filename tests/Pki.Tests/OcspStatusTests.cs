using Melsano.Pki;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;

namespace Pki.Tests;

public class OcspStatusTests
{
    [Fact]
    public void RevokedStatusWithoutReasonIsRead()
    {
        var when = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        var status = new OcspCertificateRevocationStatus(
            new Org.BouncyCastle.Ocsp.RevokedStatus(new RevokedInfo(new Asn1GeneralizedTime(when), null)));
        Assert.Equal(OcspCertificateStatus.Revoked, status.Status);
        Assert.Null(status.RevocationReason);
        Assert.Equal(new DateTimeOffset(when), status.RevocationDate);
    }

    [Fact]
    public void RequestCarriesTheGivenNonce()
    {
        var request = new Org.BouncyCastle.Ocsp.OcspReq(OcspRequestEncoding.Encode(new List<Certificate>(), 42));
        var nonce = request.RequestExtensions?.GetExtension(OcspObjectIdentifiers.PkixOcspNonce);
        Assert.NotNull(nonce);
        var value = Asn1OctetString.GetInstance(nonce.GetParsedValue()).GetOctets();
        Assert.Equal(BitConverter.GetBytes(42L), value);
    }
}
