/*
 * Runs the whole site over HTTP on a TestServer. The host is built by the site's Program with a
 * per-test Postgres database and file-system blob storage in a new temporary folder, with
 * background jobs off and billing, the Iugu gateway and NF-e receipts on. Calls from the host's
 * HTTP client factory are rerouted by ToStandIns to the local IuguServer and NFEioServer, and the
 * Iugu library's static base URL points at the same server. Each test gets a fresh host and
 * organization from InitializeAsync, calls the API through SignerSite.CallerAsync clients, and
 * checks JSON answers via okAsync and the servers' recorded calls.
 */
using System.Net;
using System.Net.Http.Json;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Over HTTP, billing with the Iugu gateway (stubs/IuguServer) and NF-e receipts (stubs/NFEioServer) in the site
/// as its Program builds it (served after the start stopped at the PKI SDK licence), a default plan made by the
/// root's billing administrator.
/// </summary>
[Collection(SignerSite.Collection)]
public class SiteBillingGatewayTests : IAsyncLifetime
{
    private IHost host = null!;
    /// <summary>
    /// The account id given to IuguServer is the one the credential test expects the gateway to
    /// accept; a different account is refused.
    /// </summary>
    private readonly IuguServer iugu = new("iugu-token", "account-1");
    private readonly NFEioServer nfeio = new("nfe-key", "company-1");
    /// <summary>
    /// The organization every test bills; InitializeAsync inserts it into each fresh database.
    /// </summary>
    private readonly Subscription org = new() { Id = Guid.NewGuid(), Name = "Org", CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now };

    /// <summary>The gateways' own addresses (Iugu's credential check, NFE.io's API) go to their stand-ins.</summary>
    private sealed class ToStandIns(SiteBillingGatewayTests t) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            // Only the two gateway hosts are rewritten, keeping the path and query; requests to
            // any other host pass through unchanged.
            var standIn = request.RequestUri!.Host switch { "api.iugu.com" => t.iugu.Url, "api.nfe.io" => t.nfeio.Url, _ => null };
            if (standIn != null)
                request.RequestUri = new Uri(new Uri(standIn), request.RequestUri.PathAndQuery);
            return base.SendAsync(request, token);
        }
    }

    public async Task InitializeAsync()
    {
        // The Iugu library keeps its base URL in a static field, so it is set to this test's
        // server before the host can make gateway calls.
        global::iugu.net.Lib.IuguClient.BaseUrl = iugu.Url + "v1/";
        // The database name carries a new GUID, so each per-test class instance gets its own empty
        // database for AutoUpdateDatabase to build. TestServer replaces the real server, and
        // ConfigureHttpClientDefaults gives every factory client ToStandIns as its primary
        // handler.
        host = Melsano.Signer.Site.Program.CreateHostBuilder([
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true", "--Oidc:Enabled=false",
            $"--ConnectionStrings:DefaultConnection={SignerSite.Server};Database=signer_host_{Guid.NewGuid():N}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("signer-host").FullName}",
            "--General:SiteUrl=https://signer.example.com/", "--PkiSuite:SdkLicense=AAAA", "--General:ProcessBackgroundJobs=false",
            "--Billing:Enabled=true", "--PaymentGateway:Enabled=true", "--PaymentGateway:Gateway=Iugu", "--Iugu:ApiToken=iugu-token",
            "--Iugu:AccountId=account-1", "--InvoiceReceipt:Enabled=true", "--InvoiceReceipt:Gateway=NFEio",
            "--InvoiceReceipt:CityServiceCode=0107", "--General:SiteName=Signer", "--ElectronicSignature:Enabled=true", "--NFEio:ApiKey=nfe-key", "--NFEio:CompanyId=company-1",
            "--Logging:LogLevel:Default=Warning", "--hostBuilder:reloadConfigOnChange=false",
        ]).ConfigureServices(s => s.AddSingleton<IServer, TestServer>()
            .ConfigureHttpClientDefaults(c => c.ConfigurePrimaryHttpMessageHandler(() => new ToStandIns(this)))).Build();
        // The site's own start is expected to throw at the PKI licence; StartAsync then starts the
        // host so the TestServer can answer requests.
        await Assert.ThrowsAnyAsync<Exception>(() => host.StartMelsanoSpaAsync());
        await host.StartAsync();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // The organization is added through a scope of its own once the host has started and the
        // database exists.
        db.Add(org);
        await db.SaveChangesAsync();
    }

    public async Task DisposeAsync()
    {
        // The host is stopped before it is handed to SignerSite.StopAsync, and the two local
        // servers are disposed last.
        await host.StopAsync();
        await SignerSite.StopAsync(host);
        iugu.Dispose();
        nfeio.Dispose();
    }

    /// <summary>
    /// Every caller acts within the test's organization, with the given organization role and any
    /// root roles.
    /// </summary>
    private Task<HttpClient> callerAsync(Roles role, params RootRoles[] rootRoles) => SignerSite.CallerAsync(host, org.Id, role, rootRoles);

    /// <summary>
    /// Fails the test with the status code and body when the answer is not a success, so a failing
    /// call shows the server's message.
    /// </summary>
    private static async Task<JToken> okAsync(Task<HttpResponseMessage> call)
    {
        var response = await call;
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {text}");
        // An empty body becomes a JSON null token, so answers without content, such as the plan
        // update, still pass.
        return text.Length == 0 ? JValue.CreateNull() : JToken.Parse(text);
    }

    /// <summary>The root's billing administrator makes a plan pricing e-signatures the default (as the README says).</summary>
    private async Task defaultPlanAsync()
    {
        var billing = await callerAsync(Roles.Signer, RootRoles.BillingAdmin);
        // The price table charges 2.5 per ElectronicSignature transaction with Simple pricing; the
        // charging test expects exactly that value.
        var plan = new
        {
            name = "Basic", description = "basic", isAvailable = true, notifiedEmails = Array.Empty<string>(), isDefaultPlan = true,
            priceTable = new[] { new { transactionType = "ElectronicSignature", pricingType = "Simple", price = 2.5m } },
        };
        // The created plan's id is read from the id field of the creation answer.
        var id = (string)(await okAsync(billing.PostAsJsonAsync("api/admin/billing/billing-plans", plan)))["id"]!;
        // The same body, with isDefaultPlan set, is sent again as an update to the plan just
        // created.
        await okAsync(billing.PutAsJsonAsync($"api/admin/billing/billing-plans/{id}", plan));
    }

    /// <summary>The organization's administrator gives its billing information; an invoice of the month is due.</summary>
    private async Task<(HttpClient admin, int invoiceId)> billedAsync()
    {
        // The default plan comes first, so the organization is billed under it.
        await defaultPlanAsync();
        var admin = await callerAsync(Roles.Administrator);
        await okAsync(admin.PutAsJsonAsync($"api/billing/organizations/{org.Id}/billing-information", new
        {
            type = "Individual", individual = new { name = "Ana", identifier = "52998224725" }, email = "ana@example.com", zipCode = "01310100",
            streetAddress = "Av. Paulista", addressNumber = "1000", additionalAddressInfo = "10th floor", neighborhood = "Bela Vista", city = "São Paulo", state = "SP", cityCode = "3550308",
        }));
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // The invoice is created directly through InvoiceService for a fixed month with a value of
        // 49.90; its id is what the invoice endpoints take.
        var invoice = await scope.ServiceProvider.GetRequiredService<InvoiceService>().GetOrCreateAsync(2026, 12, (await db.Subscriptions.FindAsync(org.Id))!);
        invoice.Value = 49.90m;
        await db.SaveChangesAsync();
        return (admin, invoice.Id);
    }

    [Fact]
    public async Task Billing_information_is_stored_and_an_iugu_invoices_bank_slip_and_pix_qr_download()
    {
        var (admin, invoiceId) = await billedAsync();

        var details = await okAsync(admin.GetAsync($"api/billing/organizations/{org.Id}/details"));
        Assert.Equal("ana@example.com", (string)details["information"]!["email"]!);
        // The bank-slip answer gives a location the slip can be downloaded from.
        var slip = (string)(await okAsync(admin.PostAsync($"api/invoices/{invoiceId}/payments/bankslip", null)))["location"]!;
        var pix = await okAsync(admin.PostAsync($"api/invoices/{invoiceId}/payments/pix", null));

        // This client carries no caller identity, yet it fetches both the slip and the QR links.
        var client = host.GetTestServer().CreateClient();
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(await client.GetByteArrayAsync(slip), 0, 4));
        // The QR ticket's bytes, read as UTF-8, equal the pix text the payment answer returned.
        Assert.Equal((string)pix["text"]!, System.Text.Encoding.UTF8.GetString(await client.GetByteArrayAsync((string)pix["qrCodeTicket"]!["location"]!)));
        // Both payment requests were served from one gateway invoice: the server saw exactly one
        // invoice creation.
        Assert.Single(iugu.Calls, c => c == "POST /v1/invoices");
        // The invoice's creation is in the root's log of gateway operations.
        var operations = await okAsync((await callerAsync(Roles.Signer, RootRoles.BillingAdmin)).GetAsync("api/admin/billing/gateway-operations/summary"));
        // lastSucceededDate is set once a gateway operation has succeeded, here the invoice
        // creation.
        Assert.NotEqual(JTokenType.Null, operations["lastSucceededDate"]!.Type);
    }

    [Fact]
    public async Task An_invoices_nfe_receipt_is_issued_at_nfeio()
    {
        var (_, invoiceId) = await billedAsync();
        var billing = await callerAsync(Roles.Signer, RootRoles.BillingAdmin);

        // The root billing administrator issues the receipt, and the answer carries the receipt's
        // status.
        var receipt = await okAsync(billing.PostAsync($"api/invoices/{invoiceId}/receipts", null));

        // The receipt took one call to the service-invoice path of the company id the host was
        // configured with.
        Assert.Single(nfeio.Calls, c => c == "POST /v1/companies/company-1/serviceinvoices");
        Assert.Equal("Created", (string)receipt["status"]!);
    }

    [Fact]
    public async Task The_roots_billing_administrator_sets_iugu_credentials_the_gateway_accepts()
    {
        var billing = await callerAsync(Roles.Signer, RootRoles.BillingAdmin);

        // account-2 is not the account IuguServer was created with, so this update answers 422
        // with PaymentGatewayAccountRejected; it bypasses okAsync because it is meant to fail.
        var wrongAccount = await billing.PutAsJsonAsync("api/admin/billing/gateway-settings", new { enabled = true, iugu = new { accountId = "account-2", apiToken = "iugu-token" } });
        await okAsync(billing.PutAsJsonAsync("api/admin/billing/gateway-settings", new { enabled = true, iugu = new { accountId = "account-1", apiToken = "iugu-token", testMode = true } }));

        Assert.Equal(HttpStatusCode.UnprocessableEntity, wrongAccount.StatusCode);
        Assert.Contains("PaymentGatewayAccountRejected", await wrongAccount.Content.ReadAsStringAsync());
        // Reading the settings back shows that the accepted update's testMode was kept.
        Assert.True((bool)(await okAsync(billing.GetAsync("api/admin/billing/gateway-settings")))["iugu"]!["testMode"]!);
    }

    [Fact]
    public async Task An_electronic_signature_is_charged_at_the_plans_price()
    {
        await defaultPlanAsync();
        // A new user, saved together with the document through the signer's User navigation.
        var ana = new User { Id = Guid.NewGuid(), Name = "Ana", Subject = "sub-ana", EmailAddress = "ana@example.com" };
        var signer = new Melsano.Signer.Site.Entities.Signer { Id = Guid.NewGuid(), Step = 1, Status = ActionStatus.Pending, User = ana, EmailAddress = ana.EmailAddress,
            RequiredAuthenticationToSignElectronically = [AuthenticationTypes.EmailToken] };
        // A plain-text document whose only action needs an e-mail token, inserted directly into
        // the database.
        var doc = new Document
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.txt", FileSize = 1, MimeType = "text/plain",
            ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.InProgress, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
            CreatedById = ana.Id, SubscriptionId = org.Id, SignatureType = SignatureTypes.Simple, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now,
            FlowActions = [signer],
        };
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.Add(doc);
            await db.SaveChangesAsync();
        }
        var admin = await callerAsync(Roles.Administrator);
        // The organization's administrator asks for the action's URL; its ticket query parameter
        // is what the public endpoints below accept.
        var url = new Uri((string)(await okAsync(admin.PostAsJsonAsync($"api/documents/{doc.Id}/action-url", new { flowActionId = signer.Id, emailAddress = ana.EmailAddress })))["url"]!);

        var ticket = System.Web.HttpUtility.ParseQueryString(url.Query)["ticket"];
        var anonymous = host.GetTestServer().CreateClient();
        // The anonymous client requests the e-mail code with only the ticket; the code is then
        // read from the database, since no mail is read here.
        await okAsync(anonymous.PostAsJsonAsync("api/documents/public/email-authentication-code", new { ticket }));
        string emailCode;
        using (var scope = host.Services.CreateScope())
            emailCode = (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Set<ElectronicSignatureAuthenticationCode>().SingleAsync(c => c.FlowActionId == signer.Id)).Code;
        // The signature is posted to the document's Key with the ticket and the code.
        await okAsync(anonymous.PostAsJsonAsync($"api/documents/keys/{doc.Key}/electronic-signature", new { ticket, emailCode }));

        var invoices = await okAsync(admin.GetAsync($"api/invoices/organization/{org.Id}"));
        // The organization's invoice holds one item valued at 2.5, one electronic signature at the
        // default plan's price.
        Assert.Equal(2.5m, (decimal)invoices["items"]!.Single()["value"]!);
    }
}
