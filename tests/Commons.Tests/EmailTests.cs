/*
 * Tests the e-mail sender through its providers: SMTP to a local receiver, SendGrid to a local
 * HTTP server, and SES on moto. Each is built through EmailSetup from a flat settings dictionary.
 * The tests also check that a named sender with an unknown type fails when it is created. Each
 * test checks what reached the server: recipients, headers, the request path and body, or the send
 * count.
 */
using System.Text.Json;
using Melsano.Commons.EmailSender;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Commons.Tests;

/// <summary>
/// E-mail as a site registers it: AddEmailSender().AddAllProviders().Configure(section).
/// </summary>
static class EmailSetup
{
    public static ServiceProvider Build(Dictionary<string, string?> settings)
    {
        // Settings gain the Email: prefix. NtpSync:Disabled is appended, so the time sync
        // registered alongside is configured as disabled.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings.ToDictionary(kv => "Email:" + kv.Key, kv => kv.Value)
            .Append(new("NtpSync:Disabled", "true"))).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddNtpSync().Configure(configuration.GetSection("NtpSync"));
        services.AddEmailSender().AddAllProviders().Configure(configuration.GetSection("Email"));
        return services.BuildServiceProvider();
    }
}

public class EmailTests
{
    [Fact]
    public async Task Smtp_type_sends_through_mailkit_to_the_server()
    {
        // The receiver listens on its own port and records the recipients and raw data of each
        // message.
        using var smtp = new SmtpReceiver();
        using var sp = EmailSetup.Build(new()
        {
            ["Type"] = "Smtp", ["ServerHost"] = "127.0.0.1", ["ServerPort"] = smtp.Port.ToString(), ["EnableSsl"] = "false",
            ["SenderAddress"] = "noreply@example.com", ["SenderName"] = "Security", ["ReplyToAddress"] = "help@example.com",
        });
        // As a host starts them: the SMTP pool monitor (pooled connections from here on).
        foreach (var hosted in sp.GetServices<IHostedService>())
        {
            // No host runs here, so the hosted services are started by hand before the first send.
            await hosted.StartAsync(default);
        }
        using var scope = sp.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IEmailSender>().SendAsync(new EmailMessage("alice@example.com", "Hello", "<p>Hi</p>", true)
        {
            Attachments = new() { new EmailAttachment(new byte[] { 1, 2, 3 }, "a.bin", "application/octet-stream") },
        });

        // Exactly one message arrived. Its raw data carries the subject, the sender name and
        // address, the reply-to address, and the attachment's file name.
        var (recipients, data) = Assert.Single(smtp.Messages);
        Assert.Equal("alice@example.com", Assert.Single(recipients));
        Assert.Contains("Subject: Hello", data);
        Assert.Contains("From: Security <noreply@example.com>", data);
        Assert.Contains("Reply-To: help@example.com", data);
        Assert.Contains("a.bin", data);
    }

    [Fact]
    public async Task SendGrid_posts_the_message_to_the_web_api()
    {
        // The HTTP server answers every request with 202 and an empty body, and records each
        // request.
        using var sendGrid = new HttpStandIn(_ => (202, ""));
        using var sp = EmailSetup.Build(new()
        {
            ["Type"] = "SendGrid", ["Endpoint"] = sendGrid.Url + "v3/", ["ApiKey"] = "key-1", ["SenderAddress"] = "noreply@example.com",
        });
        using var scope = sp.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IEmailSender>().SendAsync(new EmailMessage("bob@example.com", "Report", "text", false));

        var request = Assert.Single(sendGrid.Requests);
        Assert.Equal("/v3/mail/send", request.Path);
        // The API key goes out as a bearer token in the Authorization header.
        Assert.Equal("Bearer key-1", request.Headers["Authorization"]);
        var mail = JsonDocument.Parse(request.Body).RootElement;
        Assert.Equal("bob@example.com", mail.GetProperty("personalizations")[0].GetProperty("to")[0].GetProperty("email").GetString());
        // With false as the last constructor argument, the content is sent as text/plain.
        Assert.Equal("text/plain", mail.GetProperty("content")[0].GetProperty("type").GetString());
    }

    [Fact]
    public void Named_sender_needs_a_known_provider_type()
    {
        // The default Smtp sender is valid. Only the named sender Other has an unknown type, and
        // it fails when created, not when the provider is built.
        using var sp = EmailSetup.Build(new() { ["Type"] = "Smtp", ["Other:Type"] = "Carrier-Pigeon" });
        var ex = Assert.Throws<InvalidOperationException>(() => sp.GetRequiredService<IEmailSenderFactory>().CreateEmailSender("Other"));
        Assert.Contains("Carrier-Pigeon", ex.Message);
        // The message names the unknown type and lists the known ones, SendGrid among them.
        Assert.Contains("SendGrid", ex.Message);
    }
}

[Collection("moto")]
public class AwsSesEmailTests
{
    private readonly MotoFixture moto;
    public AwsSesEmailTests(MotoFixture moto) => this.moto = moto;

    [Fact]
    public async Task AwsSes_sends_through_the_ses_api_of_moto()
    {
        // The sender address is verified in moto before any mail is sent from it.
        await moto.SendAsync(HttpMethod.Post, "/", "ses", "Action=VerifyEmailIdentity&EmailAddress=noreply%40example.com");
        using var sp = EmailSetup.Build(new()
        {
            ["Type"] = "AwsSes", ["Region"] = "us-east-1", ["AccessKey"] = "test", ["SecretKey"] = "test", ["SenderAddress"] = "noreply@example.com",
        });
        using var scope = sp.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<IEmailSender>().SendAsync(new EmailMessage("carol@example.com", "Hi", "<b>hi</b>", true));

        Assert.False(string.IsNullOrEmpty(result.MessageId));
        var quota = await moto.SendAsync(HttpMethod.Post, "/", "ses", "Action=GetSendQuota");
        // The send quota shows one message sent in the last 24 hours, so the send reached moto.
        Assert.Contains("<SentLast24Hours>1.0</SentLast24Hours>", quota);
    }
}
