using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Signature sessions: created for the subscription with a link carrying the session's token,
/// then listed and read as pending.
/// </summary>
public class SignatureSessionJobTests : TelreToHostTests
{
    [Fact]
    public async Task Created_session_is_pending_and_listed_with_its_signer_link()
    {
        using var scope = host.Services.CreateScope();
        var sessions = controller<SignatureSessionsController>(scope);

        var created = await sessions.Create(new CreateSignatureSessionRequest { ReturnUrl = "https://app.example.com/done" });
        var listed = Assert.Single((await sessions.List(new() { Limit = 10 })).Items);
        var session = await sessions.Get(created.SessionId);

        Assert.StartsWith("https://telreto.example.com/", created.RedirectUrl);
        Assert.Equal(created.SessionId, listed.Id);
        Assert.Equal(SignatureSessionStatus.Pending, session.Status);
        Assert.Equal(subscription.Id, session.SubscriptionId);
    }
}
