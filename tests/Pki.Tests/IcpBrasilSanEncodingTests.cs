/*
 * Encodes the ICP-Brasil names of a natural person and reads the result back as GeneralNames with
 * BouncyCastle. It checks that the e-mail goes into the rfc822Name entry with its capitals and
 * long top-level domain exactly as given.
 */
using Melsano.Pki.Issuer;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace Pki.Tests;

/// <summary>
/// 039: the ICP-Brasil subject alternative names that the certificate issuers (044, 006) encode.
/// </summary>
public class IcpBrasilSanEncodingTests
{
    [Fact]
    public void EmailWithCapitalsAndALongTopLevelDomainIsEncoded()
    {
        var encoded = new IcpBrasilSanEncoding.PessoaFisica
        {
            Cpf = "12345678909", DataNascimento = new DateTime(1980, 5, 6), Email = "Maria.Souza@Example.Company",
        }.Encode();

        var names = GeneralNames.GetInstance(Asn1Object.FromByteArray(encoded)).GetNames();
        // Single fails unless there is exactly one rfc822Name entry.
        var email = Assert.Single(names, n => n.TagNo == GeneralName.Rfc822Name);
        Assert.Equal("Maria.Souza@Example.Company", DerIA5String.GetInstance(email.Name).GetString());
    }
}
