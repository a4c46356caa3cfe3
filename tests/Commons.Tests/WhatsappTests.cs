using System.Text.Json;
using Melsano.Commons.Whatsapp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Commons.Tests;

public class WhatsappTests
{
    private static ServiceProvider build(Dictionary<string, string?> settings)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddWhatsappServices().Configure(configuration.GetSection("WhatsApp"));
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task Meta_posts_the_template_message_to_the_graph_api()
    {
        using var graph = new HttpStandIn(_ => (200, "{\"messages\":[{\"id\":\"wamid.1\"}]}"));
        using var sp = build(new()
        {
            ["WhatsApp:Type"] = "Meta", ["WhatsApp:Endpoint"] = graph.Url, ["WhatsApp:AccessToken"] = "tok", ["WhatsApp:PhoneNumberId"] = "123",
        });
        // The one body parameter, "4321", fills the template's variable, and the reply's
        // messages[0].id comes back on Messages.
        var response = await sp.GetRequiredService<IWhatsappSender>().SendTemplateMessageAsync("5511987654321", "otp", bodyParameters: new() { "4321" }, languageCode: "pt_BR");

        Assert.Equal("wamid.1", Assert.Single(response.Messages).Id);
        var request = Assert.Single(graph.Requests);
        // The path ends with the configured PhoneNumberId followed by /messages, and the access
        // token is sent as a Bearer token.
        Assert.EndsWith("/123/messages", request.Path);
        Assert.Equal("Bearer tok", request.Headers["Authorization"]);
        var body = JsonDocument.Parse(request.Body).RootElement;
        Assert.Equal("5511987654321", body.GetProperty("to").GetString());
        Assert.Equal("otp", body.GetProperty("template").GetProperty("name").GetString());
    }

    [Fact]
    public async Task Without_a_type_the_fallback_type_sends()
    {
        using var zenvia = new HttpStandIn(_ => (200, "{\"id\":\"z1\"}"));
        // With no WhatsApp:Type, FallbackType decides the sender, and it reads its endpoint, token
        // and phone number from the same section.
        using var sp = build(new() { ["WhatsApp:FallbackType"] = "Zenvia", ["WhatsApp:Endpoint"] = zenvia.Url, ["WhatsApp:ApiToken"] = "tok", ["WhatsApp:PhoneNumber"] = "5511900000000" });
        await sp.GetRequiredService<IWhatsappSender>().SendTemplateMessageAsync("5511987654321", "otp", bodyParameters: new() { "4321" }, languageCode: "pt_BR");

        Assert.Equal("/v2/channels/whatsapp/messages", Assert.Single(zenvia.Requests).Path);
    }
}
