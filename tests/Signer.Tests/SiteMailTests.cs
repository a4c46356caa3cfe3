using System.Net;
using System.Net.Sockets;
using Melsano.Commons.EmailSender;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.NotificationSenders.Email;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Notification mails as the site formats them (its mail formatters and custom localizers) and sends them
/// (its e-mail notification sender), to a mail web API captured on this machine.
/// </summary>
public class SiteMailTests : SignerHostTests
{
    private static readonly MailApi mailApi = new();

    protected override string[] Settings =>
        ["--Email:Type=SendGrid", $"--Email:Endpoint={mailApi.Url}v3/", "--Email:ApiKey=key", "--Email:SenderAddress=noreply@example.com"];

    [Fact]
    public async Task TheElectronicSignatureCodeGoesOutByMail()
    {
        using var scope = host.Services.CreateScope();
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationRepository>();
        var doc = new Document { Id = Guid.NewGuid(), Name = "contract", SubscriptionId = org.Id };
        var code = new ElectronicSignatureAuthenticationCode { User = ana, UserId = ana.Id, Code = "472913", EmailAddress = ana.EmailAddress, RecipientType = RecipientType.Email };

        var notification = await notifications.CreateElectronicSignatureAuthenticationCodeNotificationAsync(code, doc);
        await scope.ServiceProvider.GetRequiredService<IEmailNotificationSender>().SendAsync(
            new EmailMessage(notification.Recipient, notification.Subject, await notifications.GetContentAsync(notification), notification.IsContentHtml), isResend: false);

        // Posted as the mail API takes it: to Ana, the code in its subject and text, the site's template filled.
        var mail = Assert.Single(mailApi.Bodies);
        Assert.Contains("\"email\":\"ana@example.com\"", mail);
        Assert.Contains("Authentication code: 472913", mail);
        Assert.Contains("Your code to sign contract is 472913.", mail);
        Assert.DoesNotContain("{{", mail);
    }

    /// <summary>The mail web API's send route on 127.0.0.1: keeps each posted message.</summary>
    private sealed class MailApi
    {
        private readonly HttpListener listener = new();
        public string Url { get; }
        public List<string> Bodies { get; } = new();

        public MailApi()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    using (var reader = new StreamReader(context.Request.InputStream)) lock (Bodies) Bodies.Add(reader.ReadToEnd());
                    context.Response.StatusCode = 202;
                    context.Response.Close();
                }
            });
        }
    }
}
