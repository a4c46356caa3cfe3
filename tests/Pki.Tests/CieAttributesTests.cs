using Melsano.Pki;
using Org.BouncyCastle.Asn1;

namespace Pki.Tests;

/// <summary>
/// 039: the ICP-Brasil student card (CIE) attributes 044's CIE formatter writes into attribute certificates.
/// </summary>
public class CieAttributesTests
{
    [Fact]
    public void StudentIdentityIsTheFixedWidthLayout()
    {
        var encoded = new CieStudentIdentity
        {
            DataNascimento = new DateTime(2001, 2, 3), Cpf = "01234567890", Matricula = "2024A1", RG = "123456", RGEmissor = "SSP", RGEmissorUF = "DF",
        }.Encode();

        var value = System.Text.Encoding.Latin1.GetString(Asn1OctetString.GetInstance(encoded).GetOctets());
        Assert.Equal("03022001" + "01234567890" + "0000000002024A1" + "000000000123456" + "SSPDF", value);
    }
}
