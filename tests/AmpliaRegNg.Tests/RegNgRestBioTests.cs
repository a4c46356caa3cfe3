/*
 * Serves the site with liveness enabled, FaceTec as the presential liveness type and the liveness
 * endpoint pointed at a local server, then runs one liveness round on one order. The test seeds
 * the authorities, creates an order with a general manager key through its local postAsync, and
 * moves the order to PendingHolder in the database. It then starts a session, fetches the session
 * page to get a ticket, and completes anonymously with that ticket. Finally it checks the order's
 * counters and the one event data row that records the result.
 */
using System.Net;
using System.Net.Http.Json;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.RestBio;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using StandIns;

namespace AmpliaRegNg.Tests;

/// <summary>RestBio liveness of an order through the site's controller, against the TelreTo stand-in.</summary>
[Collection(RegNgSite.Collection)]
public class RegNgRestBioTests : IAsyncLifetime
{
    /// <summary>
    /// The server is built with the same key that the site is given as --TelreTo:ApiKey, and its
    /// Url becomes the site's endpoint.
    /// </summary>
    readonly TelreToServer telreTo = new("telreto-key");
    IHost host = null!;

    public async Task InitializeAsync() => host = await RegNgSite.ServeAsync("--Order:LivenessEnabled=true", "--Order:PresentialLivenessType=FaceTec", $"--TelreTo:Endpoint={telreTo.Url}", "--TelreTo:ApiKey=telreto-key");

    public async Task DisposeAsync()
    {
        await RegNgSite.StopAsync(host);
        telreTo.Dispose();
    }

    [Fact]
    public async Task Liveness_TheManagerStartsATelreToSession_TheHoldersTicketCompletesItOnTheOrder()
    {
        // One scope serves the whole test: seeding, and the AppDbContext used both to change the
        // order and to read it back.
        using var scope = host.Services.CreateScope();
        var (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
        var key = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        var http = host.GetTestClient();
        // postAsync adds the manager's key and the subscription header. The completion call later
        // goes through the bare client because it is anonymous.
        async Task<HttpResponseMessage> postAsync(string path, object body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(body) };
            request.Headers.Add("X-Api-Key", key);
            request.Headers.Add("X-Subscription", raId.ToString());
            return await http.SendAsync(request);
        }
        var created = await postAsync("api/brazil/orders", new Melsano.AmpliaRegNg.Api.Orders.OrderCreateRequest<Melsano.AmpliaRegNg.Api.Orders.BrazilOrderCreateParameters>
        {
            RegistrationAuthority = new Melsano.AmpliaRegNg.Api.Authorities.AuthorityReference { Id = raId },
            CertificateType = new CertificateTypeReference { Id = typeId }, IssueType = IssueTypes.Presential, Validity = new PeriodModel { Years = 1 },
            Parameters = new Melsano.AmpliaRegNg.Api.Orders.BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
            Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
        });
        var number = (await created.Content.ReadFromJsonAsync<Melsano.AmpliaRegNg.Api.Orders.OrderCreateResponse>())!.Number;

        // Liveness is taken while the order waits for its holder.
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        (await db.Orders.SingleAsync()).Status = OrderStatus.PendingHolder;
        // The status change is saved before the start call, because the site reads the order from
        // the database in its own request scope.
        await db.SaveChangesAsync();

        var started = await postAsync("api/rest-bio/start", new RestBioStartRequest { OrderNumber = number });
        Assert.Equal(HttpStatusCode.OK, started.StatusCode);
        var start = (await started.Content.ReadFromJsonAsync<RestBioStartResponse>())!;
        // AsNoTracking makes this read go to the database. Otherwise the context would hand back
        // the entity it already tracks, without the session values the site wrote.
        var order = await db.Orders.AsNoTracking().SingleAsync();

        // The session URL lies under the local server's Url and ends with the session id the site
        // stored on the order. One start leaves LivenessSessionCount at 1.
        Assert.StartsWith(telreTo.Url, start.SessionUrl);
        Assert.EndsWith(order.LivenessSessionId.ToString()!, start.SessionUrl);
        Assert.Equal(1, order.LivenessSessionCount);

        // The holder's page (embedded: the session's origin is the site) ends the capture, failed, and hands its ticket;
        // the anonymous completion takes it with the start's state.
        using var browser = new HttpClient();
        // A plain HttpClient is used because the session URL is on a real listener, not the
        // in-process test server. The page's body is the ticket.
        var ticket = await browser.GetStringAsync(start.SessionUrl);
        // Completion carries only the start's State and the ticket, with no key or subscription
        // headers.
        var completed = await http.PostAsync("api/rest-bio/complete", JsonContent.Create(new RestBioCompleteRequest { State = start.State, Ticket = ticket }));
        Assert.Equal(HttpStatusCode.OK, completed.StatusCode);
        // Failure is an enum, so the read needs the string enum converter. A non-null Failure
        // means the capture was reported as failed.
        Assert.NotNull((await completed.Content.ReadFromJsonAsync<RestBioCompleteResponse>(new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web) { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } }))!.Failure);
        order = await db.Orders.AsNoTracking().SingleAsync();
        Assert.False(order.LivenessSucceeded);
        Assert.Equal(1, order.LivenessCount);
        // Exactly one EventData row has a LivenessSuccess value. Its event's Details record the
        // session id and the attempt count.
        var recorded = await db.Set<EventData>().Include(d => d.Event).SingleAsync(d => d.LivenessSuccess != null);
        Assert.False(recorded.LivenessSuccess);
        Assert.Equal($"Session: {order.LivenessSessionId}, Attempts: 1", recorded.Event.Details);
    }
}
