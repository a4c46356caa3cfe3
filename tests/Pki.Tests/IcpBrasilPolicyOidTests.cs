using Melsano.Pki;

namespace Pki.Tests;

/// <summary>
/// 039's ICP-Brasil signature policy OIDs (2.16.76.1.7.1.policy.major.minor), as named by the
/// policy documents the policies point at.
/// </summary>
public class IcpBrasilPolicyOidTests
{
    [Fact]
    public void PolicyOidsFollowTheirDocuments()
    {
        // CAdES AD-RB: the library's V2.0 policy is PA_AD_RB_v2_3.der.
        Assert.Equal("2.16.76.1.7.1.1.2.3", Oids.IcpBrasil.CadesAdrBasicaV20);
        Assert.Equal("2.16.76.1.7.1.2.2.8", Oids.IcpBrasil.CadesAdrTempoV24);
        // CAdES AD-RA: V2.4 is PA_AD_RA_v2_6.der.
        Assert.Equal("2.16.76.1.7.1.5.2.6", Oids.IcpBrasil.CadesAdrArquivamentoV24);
        // XAdES and PAdES labels are the document versions; a .0 version has no minor arc.
        Assert.Equal("2.16.76.1.7.1.6.2.2", Oids.IcpBrasil.XadesAdrBasicaV22);
        Assert.Equal("2.16.76.1.7.1.11.1", Oids.IcpBrasil.PadesAdrBasicaV10);
        Assert.Equal("2.16.76.1.7.1.12.1.1", Oids.IcpBrasil.PadesAdrTempoV11);
    }
}
