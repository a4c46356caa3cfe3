using System.Text.Json;
using Melsano.Commons.SmsSender;
using Melsano.Commons.Whatsapp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sms = Melsano.Commons.Sms;

namespace Commons.Tests;

/// <summary>
/// SMS as the sites register it: AddSmsSender().AddAllProviders().Configure(section), beside e-mail and WhatsApp
/// (the EmailDump and WhatsApp providers send through them); or the older AddSmsServices().AddAllProviders().
/// </summary>
static class SmsSetup
{
    public static ServiceProvider Build(Dictionary<string, string?> settings, LogCapture? logs = null)
    {
        // NtpSync:Disabled=true is added to every set of settings, since AddNtpSync is registered
        // beside the senders.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings.Append(new("NtpSync:Disabled", "true"))).Build();
        var services = new ServiceCollection();
        // A log provider is attached only when the test passes a LogCapture; otherwise logging is
        // registered with no providers added.
        services.AddLogging(b => { if (logs != null) b.AddProvider(logs); });
        services.AddNtpSync().Configure(configuration.GetSection("NtpSync"));
        services.AddEmailSender().AddAllProviders().Configure(configuration.GetSection("Email"));
        services.AddWhatsappServices().Configure(configuration.GetSection("WhatsApp"));
        // The newer sender reads "SMS" and the older one reads "SmsServices". Because the sections
        // are separate, a test can configure either one or both.
        services.AddSmsSender().AddAllProviders().Configure(configuration.GetSection("SMS"));
        services.AddSmsServices().AddAllProviders().Configure(configuration.GetSection("SmsServices"));
        return services.BuildServiceProvider();
    }
}

public class SmsSenderTests
{
    [Fact]
    public async Task Simulator_logs_the_message_instead_of_sending_it()
    {
        var logs = new LogCapture();
        using var sp = SmsSetup.Build(new() { ["SMS:Type"] = "Simulator" }, logs);
        using var scope = sp.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<ISmsSender>().SendAsync("+5511987654321", "code 1234");

        Assert.Equal(SmsSendType.Message, result.Type);
        // The simulator writes the number and the text into a "[SMS SIMULATION]" log line instead
        // of calling any gateway.
        Assert.Contains(logs.Lines, l => l.Contains("[SMS SIMULATION]") && l.Contains("+5511987654321") && l.Contains("code 1234"));
    }

    [Fact]
    public async Task EmailDump_mails_each_sms_to_the_configured_address()
    {
        using var smtp = new SmtpReceiver();
        using var sp = SmsSetup.Build(new()
        {
            ["SMS:Type"] = "EmailDump", ["SMS:EmailAddress"] = "qa@example.com",
            ["Email:Type"] = "Smtp", ["Email:ServerHost"] = "127.0.0.1", ["Email:ServerPort"] = smtp.Port.ToString(), ["Email:EnableSsl"] = "false", ["Email:SenderAddress"] = "noreply@example.com",
        });
        using var scope = sp.CreateScope();
        // The token is 4321; the mail asserted below carries it as "Token: 4321", and its subject
        // names the number.
        await scope.ServiceProvider.GetRequiredService<ISmsSender>().SendTokenAsync(new SmsTokenMessage("+5511987654321", 4321, "Your code: {999999}", "otp"));

        var (recipients, data) = Assert.Single(smtp.Messages);
        Assert.Equal("qa@example.com", Assert.Single(recipients));
        Assert.Contains("Subject: SMS token to +5511987654321", data);
        Assert.Contains("Token: 4321", data);
    }

    [Fact]
    public async Task Zenvia_posts_to_the_gateway_and_maps_a_blocked_number()
    {
        var status = "00";
        using var gateway = new HttpStandIn(_ => (200, $"{{\"sendSmsResponse\":{{\"statusCode\":\"{status}\",\"detailCode\":\"000\"}}}}"));
        using var sp = SmsSetup.Build(new() { ["SMS:Type"] = "Zenvia", ["SMS:Account"] = "acme", ["SMS:Password"] = "pw", ["SMS:Endpoint"] = gateway.Url });
        using var scope = sp.CreateScope();
        var sender = scope.ServiceProvider.GetRequiredService<ISmsSender>();

        await sender.SendAsync("+5511987654321", "hello");
        var request = Assert.Single(gateway.Requests);
        Assert.Equal("/services/send-sms", request.Path);
        Assert.StartsWith("Basic ", request.Headers["Authorization"]);
        // Zenvia receives the number without its leading plus.
        Assert.Equal("5511987654321", JsonDocument.Parse(request.Body).RootElement.GetProperty("sendSmsRequest").GetProperty("to").GetString());

        status = "07";
        // Gateway status "07" is mapped to SmsBadNumberException.
        await Assert.ThrowsAsync<SmsBadNumberException>(() => sender.SendAsync("+5511987654321", "hello"));
        Assert.False(sender.CanSendTo("+15555550100"));
        // The +1 number is refused before any request is made, which is why the gateway has still
        // seen only the two earlier requests.
        await Assert.ThrowsAsync<NotSupportedException>(() => sender.SendAsync("+15555550100", "hello"));
        Assert.Equal(2, gateway.Requests.Count);
    }

    [Fact]
    public async Task Generic_posts_to_any_gateway_with_the_configured_authentication()
    {
        using var gateway = new HttpStandIn(_ => (200, "{}"));
        // The endpoint includes its own path, and ApiKey authentication sends the key in the
        // X-Api-Key header.
        using var sp = SmsSetup.Build(new() { ["SMS:Type"] = "Generic", ["SMS:Endpoint"] = gateway.Url + "sms", ["SMS:AuthType"] = "ApiKey", ["SMS:ApiKey"] = "k-9" });
        using var scope = sp.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISmsSender>().SendAsync("+15555550100", "hi");

        var request = Assert.Single(gateway.Requests);
        Assert.Equal("k-9", request.Headers["X-Api-Key"]);
        // Unlike Zenvia, the Generic provider keeps the plus in "to".
        Assert.Equal("+15555550100", JsonDocument.Parse(request.Body).RootElement.GetProperty("to").GetString());
    }

    [Fact]
    public async Task SmsToken_pads_the_template_placeholder_for_a_shorter_token()
    {
        using var api = new HttpStandIn(_ => (200, "{\"situacao\":\"OK\",\"id\":\"t-1\"}"));
        using var sp = SmsSetup.Build(new() { ["SMS:Type"] = "SmsToken", ["SMS:Key"] = "k", ["SMS:Endpoint"] = api.Url });
        using var scope = sp.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<ISmsSender>().SendTokenAsync(new SmsTokenMessage("+5511987654321", 1234, "Code {999999}", "otp"));

        Assert.Equal("t-1", result.MessageId);
        var request = JsonDocument.Parse(Assert.Single(api.Requests).Body).RootElement;
        // The four-digit token 1234 is fitted to the six-nine placeholder: two zeros pad it and
        // the placeholder keeps four nines, so "Code {999999}" becomes "Code 00{9999}". The token
        // itself goes separately in "code".
        Assert.Equal("Code 00{9999}", request.GetProperty("template").GetString());
        Assert.Equal(1234, request.GetProperty("code").GetInt32());
    }

    [Fact]
    public async Task WhatsApp_provider_sends_the_token_as_a_whatsapp_template()
    {
        var logs = new LogCapture();
        // The WhatsApp provider sends through the WhatsApp services, which are set to their
        // simulator here, so the result appears only in the log.
        using var sp = SmsSetup.Build(new() { ["SMS:Type"] = "WhatsApp", ["SMS:LanguageCode"] = "pt_BR", ["WhatsApp:Type"] = "Simulator" }, logs);
        using var scope = sp.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<ISmsSender>().SendTokenAsync(new SmsTokenMessage("+5511987654321", 555, "code {999}", "otp_message"));

        Assert.Equal(SmsSendType.Whatsapp, result.Type);
        // The WhatsApp log shows the number without its plus, next to the template name.
        Assert.Contains(logs.Lines, l => l.Contains("[WHATSAPP SIMULATION] Message delivery triggered to 5511987654321") && l.Contains("otp_message"));
    }

    [Fact]
    public void Factory_creates_the_enabled_named_senders_by_priority()
    {
        // Each named sender sits under SMS:<name>. The senders are expected in ascending Priority
        // order, and the one with Enabled=false is left out.
        using var sp = SmsSetup.Build(new()
        {
            ["SMS:Second:Type"] = "Simulator", ["SMS:Second:Priority"] = "2",
            ["SMS:First:Type"] = "Simulator", ["SMS:First:Priority"] = "1",
            ["SMS:Off:Type"] = "Simulator", ["SMS:Off:Enabled"] = "false",
        });
        var senders = sp.GetRequiredService<ISmsSenderFactory>().CreateAllSenders();
        Assert.Equal(new[] { "First", "Second" }, senders.Select(s => s.Name));
    }
}

/// <summary>
/// The "moto" collection shares one MotoFixture across its classes, so these tests run against the
/// same SNS endpoint.
/// </summary>
[Collection("moto")]
public class AmazonSnsSmsTests
{
    private readonly MotoFixture moto;
    public AmazonSnsSmsTests(MotoFixture moto) => this.moto = moto;

    [Fact]
    public async Task AmazonSns_publishes_to_the_number_on_moto_in_both_generations()
    {
        // Both generations get the same region and test credentials, so one scope can exercise
        // each sender against moto.
        using var sp = SmsSetup.Build(new()
        {
            ["SMS:Type"] = "AmazonSns", ["SMS:Region"] = "us-east-1", ["SMS:AccessKeyId"] = "test", ["SMS:SecretAccessKey"] = "test",
            ["SmsServices:Type"] = "AmazonSNS", ["SmsServices:Region"] = "us-east-1", ["SmsServices:AccessKeyId"] = "test", ["SmsServices:SecretAccessKey"] = "test",
        });
        using var scope = sp.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<ISmsSender>().SendAsync("+5511987654321", "via sns");
        Assert.Equal(SmsSendType.Accepted, result.Type);
        Assert.False(string.IsNullOrEmpty(result.MessageId));

        // The older sender is only required not to throw; its result is not checked.
        await scope.ServiceProvider.GetRequiredService<Sms.ISmsSender>().SendAsync("+5511987654322", "via sns, older sender");
    }
}

public class OlderSmsServicesTests
{
    [Fact]
    public async Task Older_sender_logs_through_its_simulator()
    {
        var logs = new LogCapture();
        // Only the older section is set here, and its simulator logs the same "[SMS SIMULATION]"
        // marker.
        using var sp = SmsSetup.Build(new() { ["SmsServices:Type"] = "Simulator" }, logs);
        await sp.GetRequiredService<Sms.ISmsSender>().SendAsync("+5511987654321", "older hello");
        Assert.Contains(logs.Lines, l => l.Contains("[SMS SIMULATION]") && l.Contains("older hello"));
    }
}
