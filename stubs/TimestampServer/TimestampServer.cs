// Stand-in for an RFC 3161 timestamp authority (a provider of 091's timestamp tiers, Timestamp:Providers:N:Url; the
// upstream authorities are not reachable here). It reads the time-stamp query the site POSTs
// (application/timestamp-query) and answers application/timestamp-reply: a granted TimeStampResp whose token signs
// the query's message imprint, nonce and policy (the example arc 2.999 when it names none) with its own RSA key and
// the self-signed time-stamping certificate it makes at its start, included when the query asks for it. A query it
// can't read gets a rejection.
using System.Formats.Asn1;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace StandIns;

public sealed class TimestampServer : StandInServer
{
    private readonly X509Certificate2 certificate;
    private long serial;

    public TimestampServer(int port = 0) : base(port)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=Stand-in Timestamp Authority", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.8") }, critical: true));
        certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1));
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        if (request.HttpMethod != "POST" || !Rfc3161TimestampRequest.TryDecode(body, out var query, out _))
            return reply(2, null);
        var info = new Rfc3161TimestampTokenInfo(query.RequestedPolicyId ?? new Oid("2.999"), query.HashAlgorithmId,
            query.GetMessageHash(), new BigInteger(++serial).ToByteArray(isBigEndian: true), DateTimeOffset.UtcNow, nonce: query.GetNonce());
        var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate)
        {
            DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"),
            IncludeOption = query.RequestSignerCertificate ? X509IncludeOption.EndCertOnly : X509IncludeOption.None,
        };
        // ESS signing-certificate-v2 (RFC 5816): the SHA-256 hash of the authority's certificate
        var essCertIds = new AsnWriter(AsnEncodingRules.DER);
        using (essCertIds.PushSequence())
        using (essCertIds.PushSequence())
        using (essCertIds.PushSequence())
            essCertIds.WriteOctetString(SHA256.HashData(certificate.RawData));
        signer.SignedAttributes.Add(new AsnEncodedData("1.2.840.113549.1.9.16.2.47", essCertIds.Encode()));
        var token = new SignedCms(new ContentInfo(new Oid("1.2.840.113549.1.9.16.1.4"), info.Encode()));
        token.ComputeSignature(signer);
        return reply(0, token.Encode());
    }

    /// <summary>TimeStampResp: the status (0 granted, 2 rejection) and the token when granted.</summary>
    private static Answer reply(int status, byte[] token)
    {
        var writer = new AsnWriter(AsnEncodingRules.DER);
        using (writer.PushSequence())
        {
            using (writer.PushSequence())
                writer.WriteInteger(status);
            if (token != null)
                writer.WriteEncodedValue(token);
        }
        return new(200, "application/timestamp-reply", writer.Encode());
    }
}
