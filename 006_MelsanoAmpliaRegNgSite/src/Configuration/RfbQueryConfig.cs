using Melsano.Pki.Stores;
using Melsano.RestClient;

namespace Melsano.AmpliaRegNg.Site.Configuration;

/// <summary>
/// Settings for the e-CAC DN query client.
/// </summary>
public class RfbQueryConfig: IHttpClientOptions
{
    // Habilita ou não consulta de DNs ao e-CAC
    public bool? Enabled { get; set; }

    // Endpoint da API (apenas para testes, nao usado em produção)
    public string Endpoint { get; set; } = "https://www6.receita.fazenda.gov.br/";

    // Thumbprint SHA-1 do certificado SSL do servidor e-CAC
    public string ServerCertificateThumbprint { get; set; }

    // Ignora a verificação do certificado SSL do servidor e-CAC
    public bool DangerousAcceptAnyServerCertificate { get; set; }

    // Certificado cliente para autenticação no e-CAC codificado na base64
    public string PfxContent { get; set; }

    // Path para o Certificado cliente para autenticação no e-CAC
    public string PfxPath { get; set; }

    // Senha do Certificado cliente para autenticação no e-CAC
    public string PfxPassword { get; set; }
}
