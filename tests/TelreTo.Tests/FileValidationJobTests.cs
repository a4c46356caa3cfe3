/*
 * Runs a real HttpListener on a free loopback port as the subscription's validation endpoint and
 * points the settings API at it. The same file description is validated twice: once while the
 * listener replies with a rejection, and once after it has stopped, so the call fails. The
 * listener task returns what the site sent, so the request body and the API key header can be
 * checked.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using FileValidationSettingsModel = Melsano.TelreTo.Site.ClientAppApi.Settings.FileValidationSettingsModel;

namespace TelreTo.Tests;

/// <summary>
/// File validation: the subscription's file validation API, set through the settings API, is asked
/// about each file described to the site; its verdict is returned, and a failed call rejects the
/// file unless the settings accept on error.
/// </summary>
public class FileValidationJobTests : TelreToHostTests
{
    [Fact]
    public async Task File_is_judged_by_the_subscription_validation_api()
    {
        // Binding to port 0 lets the operating system choose a free port. The port is released at
        // once so the HttpListener can take it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/validate/");
        listener.Start();
        // Starts waiting before the site calls out. The task handles exactly one request, so only
        // the first validation is answered.
        var answer = answerAsync(listener);
        using var scope = host.Services.CreateScope();
        var settings = controller<SubscriptionSettingsController>(scope);
        var validation = controller<FileValidationController>(scope);
        var file = new FileDescription { Name = "contract.pdf", ContentType = "application/pdf", Length = 4096 };

        await settings.UpdateFileValidationApiSettings(new FileValidationSettingsModel { Url = $"http://127.0.0.1:{port}/validate/", Enabled = true, AuthType = WebhookAuthenticationTypes.ApiKey, Secret = "s3cret" });
        var judged = await validation.ValidateFile(file);
        // With the listener stopped, the next validation cannot connect. With these settings the
        // site still returns a rejection with a reason.
        listener.Stop();
        var unanswered = await validation.ValidateFile(file);

        Assert.Equal("contract.pdf 4096 s3cret", await answer);
        Assert.False(judged.Accept);
        Assert.Equal("too big", judged.RejectReason);
        Assert.False(unanswered.Accept);
        Assert.False(string.IsNullOrEmpty(unanswered.RejectReason));
        Assert.True((await validation.GetOptions()).RemoteValidationEnabled);
    }

    private static async Task<string> answerAsync(HttpListener listener)
    {
        var context = await listener.GetContextAsync();
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        var request = Newtonsoft.Json.Linq.JObject.Parse(body);
        var reply = Encoding.UTF8.GetBytes("{\"accept\":false,\"rejectReason\":\"too big\"}");
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(reply);
        context.Response.Close();
        // Reads each field in camelCase or PascalCase, so the check does not depend on the site's
        // casing. The result joins the file name, its length and the API key header, separated by
        // spaces.
        return $"{request["name"] ?? request["Name"]} {request["length"] ?? request["Length"]} {context.Request.Headers["X-Api-Key"]}";
    }
}
