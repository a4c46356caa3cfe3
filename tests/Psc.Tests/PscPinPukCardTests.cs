/*
 * Tests the PIN/PUK card endpoint against a form template that is built here with iTextSharp and
 * uploaded to blob storage. The Amplia fake answers every call with a certificate whose e-mail and
 * validity end are fixed. Mail goes to a local SendGridServer, and the tests read the messages it
 * captures. cardAsync stores a phone and a certificate, uploads the template and calls
 * SendPinPukCard as Maria from that phone. contentOf then checks that the result has no form
 * fields left and searches its raw stream bytes for the filled values.
 */
using System.Globalization;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api.Notifications;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Controllers;
using Melsano.Psc.Site.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Psc.Tests;

/// <summary>
/// The PIN/PUK card (api/notifications/pin-puk-card): the site fills the form of its card template
/// (a customizable asset in blob storage, one per UI language) with the order, the certificate's
/// e-mail and validity from Amplia (faked), and the codes; the ticket it returns fetches the card again.
/// </summary>
public sealed class PscPinPukCardTests : PscHostTests
{
    private readonly User maria = new() { Id = Guid.NewGuid(), Name = "Maria", Subject = "sub-maria", EmailAddress = "maria@example.com" };

    /// <summary>
    /// The fixed ValidityEnd is what the second test expects the card to print as month and year.
    /// </summary>
    protected override void ConfigureOutsideServices(IServiceCollection services) =>
        services.AddScoped(_ => Fake<IAmpliaCertificateManagementService>.Create((m, a) => Task.FromResult(AmpliaAnswer.Of<ManagedCertificate>(new ManagedCertificateModel
        {
            Id = (Guid)a[0]!,
            Certificate = new CertificateInfo2 { EmailAddress = "maria@example.com", ValidityEnd = new DateTimeOffset(2027, 3, 31, 0, 0, 0, TimeSpan.Zero), SubjectName = new(), IssuerName = new() },
        }))));

    // A card template whose form has the fields the site's settings name.
    private static byte[] template()
    {
        using var output = new MemoryStream();
        var document = new Document(PageSize.A6);
        var writer = PdfWriter.GetInstance(document, output);
        document.Open();
        document.Add(new Paragraph("PIN/PUK"));
        // These are the field names the site's settings are expected to fill. Each field gets its
        // own 30-point band: i = 2 (PIN) spans y from 80 to 105.
        var names = new[] { "OrderNumber", "EMAIL", "PIN", "PUK", "ISSUESECRET", "VALIDITYEND" };
        for (var i = 0; i < names.Length; i++)
            writer.AddAnnotation(new TextField(writer, new Rectangle(20, 20 + 30 * i, 250, 45 + 30 * i), names[i]).GetTextField());
        // Closing the document finishes the PDF in the stream before its bytes are taken.
        document.Close();
        return output.ToArray();
    }

    private static string contentOf(byte[] pdf)
    {
        var reader = new PdfReader(pdf);
        // No form fields may remain, because the filled card is expected to be flattened.
        Assert.Empty(reader.AcroFields.Fields);
        var text = new StringBuilder();
        // Object numbers start at 1. Each stream is decoded by GetStreamBytes and read as Latin-1,
        // so the filled values appear as PDF literal strings in parentheses, such as (4821).
        for (var i = 1; i < reader.XrefSize; i++)
            if (reader.GetPdfObject(i) is PrStream stream)
                text.Append(Encoding.Latin1.GetString(PdfReader.GetStreamBytes(stream)));
        return text.ToString();
    }

    // Mail goes out through SendGrid's mail API (its stand-in) on this machine.
    private static readonly SendGridServer sendGrid = new(Directory.CreateTempSubdirectory("sendgrid").FullName);

    /// <summary>
    /// Turns on SendGrid mail and points it at the local server's v3 API.
    /// </summary>
    protected override string[] Settings =>
        ["--Email:Enabled=true", "--Email:Type=SendGrid", $"--Email:Endpoint={sendGrid.Url}v3/", "--Email:ApiKey=key", "--Email:SenderAddress=noreply@example.com"];

    // Maria's phone asks for the card of her certificate's order, from the card template of her UI language (the
    // caller's, pt-BR).
    private async Task<PinPukCardNotificationModel> cardAsync(bool doNotSend)
    {
        // The phone belongs to Maria, and its id is passed to the controller as the calling
        // device.
        var phone = new Device { Id = Guid.NewGuid(), User = maria, Platform = "android", PlatformDeviceId = "dev-1", Name = "Phone", FriendlyName = "Phone" };
        await addAsync(phone);
        await addAsync(newCertificate("123456", "A3"));
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<Melsano.Psc.Site.Services.BlobStorage>().PutAsync(BlobStorageFolders.Assets, "pin-puk-card-pt.pdf", template());
        var card = new PinPukCardData { FormattedOrderNumber = "12.345-6", Pin = "4821", Puk = "90317265", IssueSecret1 = "S3CR" };

        using var request = host.Services.CreateScope();
        // Each call adds a new phone and certificate, so every test stores its own.
        return await (await controller<NotificationsController>(request, maria, phone.Id)).SendPinPukCard(new PinPukCardNotificationData { CardData = card, DoNotSend = doNotSend });
    }

    [Fact]
    public async Task CardIsMailedToTheUserWithThePdfAttached()
    {
        CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
        var sent = await cardAsync(doNotSend: false);
        Assert.True(sent.WasSentSuccessfully);
        // Exactly one message reached the server, and it went to the certificate's e-mail address.
        var mail = Assert.Single(sendGrid.Mails);
        Assert.Equal("maria@example.com", mail.To);
        // The server saves each attachment to a file; the attached PDF must contain the PIN.
        Assert.Contains("(4821)", contentOf(File.ReadAllBytes(Assert.Single(mail.Attachments))));
        // No unreplaced {{ placeholder may remain in the mail text.
        Assert.DoesNotContain("{{", mail.Text);
    }

    [Fact]
    public async Task CardIsFilledFromTheTemplateOfTheUiLanguageAndItsTicketFetchesItAgain()
    {
        CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
        var sent = await cardAsync(doNotSend: true);
        // With DoNotSend, WasSentSuccessfully stays null rather than false, and the card comes
        // back in CardContent.
        Assert.Null(sent.WasSentSuccessfully);
        var content = contentOf(sent.CardContent);
        // Every filled value must appear, including the order number as formatted by the caller
        // and the validity end as 03/2027.
        Assert.All(new[] { "(12.345-6)", "(maria@example.com)", "(4821)", "(90317265)", "(S3CR)", "(03/2027)" }, v => Assert.Contains(v, content));

        using (var scope = host.Services.CreateScope())
        {
            // The ticket alone fetches the file again, through a controller that has no user.
            var file = Assert.IsType<FileStreamResult>(await controller<NotificationsController>(scope).GetPinPukCardFile(sent.CardTicket));
            Assert.Equal("application/pdf", file.ContentType);
            using var again = new MemoryStream();
            await file.FileStream.CopyToAsync(again);
            Assert.Contains("(4821)", contentOf(again.ToArray()));
        }
    }
}
