/*
 * Tests the GerenciaNet Pix client against a local PixGateway that accepts the given client id and
 * secret, and that never receives a payment. Client registers the service with a new self-signed
 * client certificate, a Pix key and an optional Disabled flag. The tests cover an immediate
 * charge, its QR code and the queries that follow, then the mapping of a gateway error and the
 * refusal of a disabled client.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.GerenciaNet.Api.Common;
using Melsano.GerenciaNet.Api.Pix.Request;
using Melsano.GerenciaNet.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class GerenciaNetTests
{
    private static IGerenciaNetService Client(string endpoint, bool disabled = false)
    {
        using var key = RSA.Create(2048);
        // The certificate is exported below, before the RSA key is disposed at the end of the
        // method.
        var certificate = new CertificateRequest("CN=client", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["GerenciaNet:Endpoint"] = endpoint.TrimEnd('/'),
            ["GerenciaNet:ClientId"] = "client",
            ["GerenciaNet:ClientSecret"] = "secret",
            ["GerenciaNet:CertificateBase64"] = Convert.ToBase64String(certificate.Export(X509ContentType.Pkcs12)),
            ["GerenciaNet:PixKey"] = "key@example.com",
            ["GerenciaNet:Disabled"] = disabled.ToString(),
        }).Build();
        var services = new ServiceCollection();
        services.AddGerenciaNet().Configure(configuration.GetSection("GerenciaNet"));
        return services.BuildServiceProvider().GetRequiredService<IGerenciaNetService>();
    }

    [Fact]
    public async Task ImmediateCharge_QrCode_AndQueries_AgainstUnpaidGateway()
    {
        using var gateway = new PixGateway("client", "secret");
        var client = Client(gateway.Url);

        var charge = await client.CobrancaImediataAsync(new CobrancaImediataRequest
        {
            Calendario = new CalendarioModel { Expiracao = 600 },
            Devedor = new DevedorModel { Nome = "Ana", Cpf = "12345678909" },
            Valor = new ValorModel { Original = "0.28" }
        });
        // The charge carries the configured Pix key, and the expiry is echoed back in seconds.
        Assert.Equal("key@example.com", charge.ChavePix);
        Assert.Equal(600, charge.Calendario.Expiracao);

        var qrCode = await client.GerarQrCodeLocationAsync(charge.Loc.Id);
        // The gateway builds the QR payload from the Pix key and the original amount.
        Assert.Equal("pix:key@example.com:0.28", qrCode.Qrcode);

        var fetched = await client.ConsultarCobrancaAsync(charge.Txid);
        // Nothing has been paid, so the charge is still ATIVA.
        Assert.Equal(CobrancaStatus.ATIVA, fetched.Status);

        var received = await client.ConsultarPixRecebidosAsync(new ConsultarPixRecebidosRequest
        {
            Inicio = DateTimeOffset.Now.AddMinutes(-5), Fim = DateTimeOffset.Now.AddMinutes(5), TxId = charge.Txid, Cpf = "12345678909"
        });
        // The window runs from five minutes before now to five minutes after, and it still lists
        // no received Pix.
        Assert.Empty(received.Pix);
    }

    [Fact]
    public async Task GatewayError_IsMappedToClientException()
    {
        using var gateway = new PixGateway("client", "secret");
        var client = Client(gateway.Url);

        var ex = await Assert.ThrowsAsync<GerenciaNetClientException>(() => client.ConsultarCobrancaAsync("unknown"));
        // The gateway's 404 is kept as the error code, together with the error name and message
        // from the body.
        Assert.Equal(HttpStatusCode.NotFound, ex.Error.ErrorCode);
        Assert.Equal("cobranca_nao_encontrada", ex.Error.ErrorName);
        Assert.Equal("Nenhuma cobranca encontrada", ex.Error.ErrorMessage);
    }

    [Fact]
    public async Task Disabled_RefusesBeforeCallingTheGateway()
    {
        using var gateway = new PixGateway("client", "secret");
        var client = Client(gateway.Url, disabled: true);

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => client.ConsultarCobrancaAsync("any"));
        // The refusal is an InvalidOperationException whose message mentions "disabled".
        Assert.Contains("disabled", ex.Message);
    }
}
