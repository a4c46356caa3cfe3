/*
 * Exercises site controllers and services resolved from a scope of the shared host, with
 * electronic signatures on and Graph and the payment gateway pointed at local test servers. Each
 * test instance starts its own GraphServer and IuguServer, and Dispose stops them. Settings reads
 * their URLs, and field initializers run before the base constructor, so the URLs are ready
 * whenever the base reads Settings. Tests build data with the fixture organization and user, call
 * one or two controller actions, and read back database rows, stored blobs or the test servers'
 * state.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Refusal;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Payments;
using Melsano.Spa.Engine.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using StandIns;
using Xunit;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;
using Document = Melsano.Signer.Site.Entities.Document;

namespace Signer.Tests;

/// <summary>
/// Through the site's controllers and services (its start stopped at the PKI SDK licence): SMS codes, refusals,
/// the default billing plan, invoices, the Iugu gateway (stubs/IuguServer) and Word templates converted by
/// the Graph stand-in (stubs/GraphServer, LibreOffice).
/// </summary>
public class SiteBillingAndCodesTests : SignerHostTests, IDisposable
{
    private readonly GraphServer graph = new("drive-1");
    private readonly IuguServer iugu = new("iugu-token");

    /// <summary>
    /// The Graph endpoint is the local server's URL plus v1.0, and the drive id matches the one
    /// GraphServer was created with.
    /// </summary>
    protected override string[] Settings => ["--ElectronicSignature:Enabled=true",
        $"--Graph:Endpoint={graph.Url}v1.0", "--Graph:DriveId=drive-1",
        "--PaymentGateway:Enabled=true", "--Iugu:ApiToken=iugu-token", "--Iugu:AccountId=account-1"];

    /// <summary>
    /// Stops the two servers this instance started; xUnit calls this after each test because the
    /// class implements IDisposable.
    /// </summary>
    public void Dispose()
    {
        graph.Dispose();
        iugu.Dispose();
    }

    /// <summary>A document in progress whose one signer, Ana, signs electronically with her phone on the action.</summary>
    private async Task<(Document, Melsano.Signer.Site.Entities.Signer)> documentAsync()
    {
        // SmsToken makes the action need an SMS code, and the phone's last four digits, 1234, are
        // what the SMS test expects back as RecipientPhoneLastDigits.
        var signer = new Melsano.Signer.Site.Entities.Signer
        {
            Id = Guid.NewGuid(), Step = 1, Status = ActionStatus.Pending, UserId = ana.Id, EmailAddress = ana.EmailAddress, Phone = "+5511999991234",
            RequiredAuthenticationToSignElectronically = [AuthenticationTypes.SmsToken],
        };
        var doc = new Document
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1,
            MimeType = "application/pdf", ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.InProgress,
            SignedDocument = new SignedDocument { Id = Guid.NewGuid() }, CreatedById = ana.Id, SubscriptionId = org.Id,
            SignatureType = SignatureTypes.ElectronicSignature, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now,
            FlowActions = [signer],
        };
        await addAsync(doc);
        return (doc, signer);
    }

    [Fact]
    public async Task The_sms_route_sends_a_code_kept_as_an_sms_code_and_the_phone_name_resends_it()
    {
        var (_, signer) = await documentAsync();
        using var scope = host.Services.CreateScope();
        var documents = controller<DocumentsController>(scope);

        // The SMS route stores a code for the action with RecipientType Sms and counts one message
        // sent.
        var sent = await documents.SendElectronicSignatureSmsAuthenticationCode(new SendAuthenticationCodeRequest { FlowActionId = signer.Id });
        // A resend with the Phone recipient type reuses the same code row: it stays Sms and its
        // count reaches 2, as asserted below.
        await documents.SendElectronicSignatureAuthenticationCode(new SendAuthenticationCodeRequest { FlowActionId = signer.Id, RecipientType = RecipientType.Phone, Resend = true });

        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // AsNoTracking makes the query build a new instance from the stored row instead of
        // returning an entity this scope's context already tracks.
        var code = await db.Set<ElectronicSignatureAuthenticationCode>().AsNoTracking().SingleAsync(c => c.FlowActionId == signer.Id);
        Assert.Equal(("1234", RecipientType.Sms, 2), (sent.RecipientPhoneLastDigits, code.RecipientType, code.NumberOfMessagesSent));
        // Every notification for the user, from both sends, went to the action's phone as an SMS.
        Assert.All(await db.Notifications.Where(n => n.UserId == ana.Id).ToListAsync(), n => Assert.Equal(("+5511999991234", RecipientType.Sms), (n.Recipient, n.RecipientType)));
    }

    [Fact]
    public async Task A_refused_documents_refusal_names_the_action_and_its_reason()
    {
        var (doc, signer) = await documentAsync();
        using var scope = host.Services.CreateScope();
        var documents = controller<DocumentsController>(scope);

        // The refusal records the action, the reason and the action's user, and GetRefusal returns
        // all three.
        await documents.Refuse(doc.Id, new RefusalRequest { FlowActionId = signer.Id, Reason = "wrong amount" });

        var refusal = await controller<DocumentsController>(scope).GetRefusal(doc.Id);
        Assert.Equal((signer.Id, "wrong amount", ana.Id), (refusal.FlowActionId, refusal.Reason, refusal.UserId));
    }

    [Fact]
    public async Task A_plan_made_the_default_is_every_organizations_plan_without_its_own()
    {
        using var scope = host.Services.CreateScope();
        // Billing is switched on by changing the options instance in place; the test's settings do
        // not enable it.
        scope.ServiceProvider.GetRequiredService<IOptions<BillingConfig>>().Value.Enabled = true;
        var admin = controller<AdminBillingController>(scope);
        // The plan endpoints need the root billing-administrator role on the controller's user.
        admin.User.SetRootRole(RootRoles.BillingAdmin);
        var data = new BillingPlanData { Name = "Basic", Description = "basic", IsAvailable = true, PriceTable = [], NotifiedEmails = [] };
        var plan = await admin.CreateBillingPlan(data);

        // The default flag is applied through an update after creation, reusing the same data
        // object.
        data.IsDefaultPlan = true;
        await admin.UpdateBillingPlan(plan.Id, data);

        var details = await controller<BillingController>(scope).GetDetails(org.Id);
        // The organization has no plan of its own, so its details show the default plan.
        Assert.Equal((plan.Id, true), (details.BillingPlan.Id, details.BillingPlan.IsDefaultPlan));
        // The plan was created with an empty price table, so the organization's table is empty
        // too.
        Assert.Empty(await controller<BillingController>(scope).GetOrganizationPriceTable(org.Id));
    }

    [Fact]
    public async Task The_invoices_controller_answers_an_organizations_invoice_summary()
    {
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<IOptions<BillingConfig>>().Value.Enabled = true;
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // GetOrCreateAsync returns the invoice for the organization's subscription and a fixed
        // month; its value is set on the tracked entity and saved so the controller reads it.
        var invoice = await scope.ServiceProvider.GetRequiredService<InvoiceService>().GetOrCreateAsync(2026, 12, (await db.Subscriptions.FindAsync(org.Id))!);
        invoice.Value = 12.5m;
        await db.SaveChangesAsync();

        var summary = await controller<InvoicesController>(scope).GetInvoiceSummary(2026, 12, org.Id);

        Assert.Equal(12.5m, summary!.Value);
    }

    [Fact]
    public async Task An_iugu_invoice_stays_unpaid_until_the_gateway_reports_it_paid()
    {
        // IuguClient.BaseUrl is static in the Iugu library, so each test that calls the gateway
        // sets it to this instance's IuguServer.
        global::iugu.net.Lib.IuguClient.BaseUrl = iugu.Url + "v1/";
        using var scope = host.Services.CreateScope();
        var gateway = scope.ServiceProvider.GetRequiredService<PaymentGatewayService>();
        var info = new BillingInformationModel
        {
            Type = BillingInformationTypes.Individual, Individual = new() { Name = "Ana", Identifier = "52998224725" }, Email = ana.EmailAddress,
            ZipCode = "01310100", StreetAddress = "Av. Paulista", AddressNumber = "1000", Neighborhood = "Bela Vista", City = "São Paulo", State = "SP",
        };
        var customerKey = await gateway.CreateCustomerAsync(org.Id, info);
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var invoice = await scope.ServiceProvider.GetRequiredService<InvoiceService>().GetOrCreateAsync(2026, 12, (await db.Subscriptions.FindAsync(org.Id))!);
        invoice.Value = 49.90m;
        await db.SaveChangesAsync();

        // The due date comes from GatewayInvoiceService, so the gateway invoice is created with
        // the same due date the site computes.
        var gatewayInvoice = await gateway.CreateInvoiceAsync(invoice, scope.ServiceProvider.GetRequiredService<GatewayInvoiceService>().GetDueDate(), customerKey, info, true);
        // Before payment the fetch reports no payment method and a zero value.
        var unpaid = await gateway.FetchInvoiceAndPaymentAsync(gatewayInvoice);
        // MarkPaid changes the invoice only on the test server; the next fetch has to pick that up
        // from the gateway.
        iugu.MarkPaid(gatewayInvoice.GatewayInvoiceKey, "iugu_pix_test");
        var paid = await gateway.FetchInvoiceAndPaymentAsync(gatewayInvoice);

        Assert.Equal((null, 0m), (unpaid.paymentMethod, unpaid.value));
        // The fetch also updated Status on the gatewayInvoice object passed in.
        Assert.Equal((PaymentMethodTypes.Pix, 49.90m, GatewayInvoiceStatus.Paid), (paid.paymentMethod, paid.value, gatewayInvoice.Status));
        var bankSlip = await scope.ServiceProvider.GetRequiredService<BlobStorage>().GetAsync(BlobStorageFolders.BankSlip, gatewayInvoice.BankSlipStorageId);
        // The first four bytes are the PDF file signature, so the stored bank slip is a PDF.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bankSlip, 0, 4));
    }

    [Fact]
    public async Task A_customer_the_gateway_refuses_raises_the_gateways_field_errors()
    {
        global::iugu.net.Lib.IuguClient.BaseUrl = iugu.Url + "v1/";
        using var scope = host.Services.CreateScope();
        var gateway = scope.ServiceProvider.GetRequiredService<PaymentGatewayService>();

        // The billing information has no address fields, so the gateway refuses the customer.
        var refused = await Assert.ThrowsAsync<PaymentGatewayException>(() => gateway.CreateCustomerAsync(org.Id, new BillingInformationModel
        {
            Type = BillingInformationTypes.Individual, Individual = new() { Name = "Ana", Identifier = "52998224725" }, Email = ana.EmailAddress,
        }));

        // The exception carries the gateway's per-field errors; only the zip code field's message
        // is checked, along with the absence of an unknown error.
        var errors = Assert.IsType<Melsano.Signer.Site.Services.Payments.Iugu.IuguErrorTemplate>(refused.GatewayErrorTemplate);
        Assert.Equal(["não pode ficar em branco"], errors.CustomerZipCode);
        Assert.Null(errors.UnknownError);
    }

    [Fact]
    public async Task A_word_template_is_read_for_its_fields_and_previewed_as_pdf_through_graph()
    {
        using var scope = host.Services.CreateScope();
        var docx = new MemoryStream();
        // The using block must end before ToArray, because the OpenXML package writes its parts to
        // the stream when it is disposed.
        using (var word = WordprocessingDocument.Create(docx, WordprocessingDocumentType.Document))
        {
            word.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new Body(new Paragraph(new Run(new Text("Contract of {Name}")))));
        }
        var uploadId = Guid.NewGuid().ToString();
        var blobs = scope.ServiceProvider.GetRequiredService<BlobStorage>();
        await blobs.PutAsync(BlobStorageFolders.Uploads, uploadId, docx.ToArray());

        // GeneratePreview asks for a PDF preview, produced through the Graph endpoint and stored
        // as a new upload whose id comes back in PreviewFile.
        var response = await controller<TemplatesController>(scope).ProcessTemplateFileRequest(new TemplateFileProcessRequest
        {
            OrganizationId = org.Id, GeneratePreview = true,
            File = new() { Id = uploadId, Name = "contract.docx", ContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
        });

        // Name is the one field, read from the {Name} placeholder in the paragraph text.
        Assert.Equal(["Name"], response.Fields);
        var preview = await blobs.GetAsync(BlobStorageFolders.Uploads, response.PreviewFile!.Id);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(preview, 0, 4));
        // No item is left on the Graph drive once the preview has been made.
        Assert.Empty(graph.ItemIds);
    }
}
