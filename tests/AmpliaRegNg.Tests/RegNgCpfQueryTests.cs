/*
 * Checks CPF queries sent to the site's rfb-query endpoint, with the site set up to forward them
 * to a local registry server that knows one person and one organization tied to that person. Each
 * query posts the same CPF with a birth date and an optional CNPJ, signed with an application key
 * for the seeded registration authority. The test then checks the answers and how many calls
 * reached the registry.
 */
using System.Net;
using System.Net.Http.Json;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using StandIns;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The CPF query (Receita Federal registry check) through the site's controller, against a registry stand-in.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgCpfQueryTests : IAsyncLifetime
{
    /// <summary>
    /// The person's birth date is stored as 02011980 here, while queries send 1980-01-02.
    /// Organization 11222333000181 lists the same CPF, so it counts as the person's own.
    /// </summary>
    readonly RfbQueryServer registry = new RfbQueryServer().WithPerson("12345678909", "FULANO DE TAL", "02011980").WithOrganization("11222333000181", "12345678909");
    IHost host = null!;

    /// <summary>
    /// Enabled turns the registry query on, and Endpoint points it at this server's URL, which is
    /// set once the field initializer has run.
    /// </summary>
    public async Task InitializeAsync() => host = await RegNgSite.ServeAsync("--RfbQuery:Enabled=true", $"--RfbQuery:Endpoint={registry.Url}");

    public async Task DisposeAsync()
    {
        await RegNgSite.StopAsync(host);
        registry.Dispose();
    }

    [Fact]
    public async Task CpfQuery_AKnownPersonIsApprovedWithTheName_AWrongBirthDateAndAStrangersOrganizationAreNot()
    {
        using var scope = host.Services.CreateScope();
        var (raId, _) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
        var key = await RegNgSite.ApplicationKeyAsync(host, raId, Melsano.AmpliaRegNg.Api.Roles.GeneralManager);
        // Every query must come back 200 OK, because a refusal is carried in Approved and
        // ReturnCode, not in the HTTP status.
        async Task<RfbQueryResponse> queryAsync(string birthDate, string? cnpj = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "api/rfb-query") { Content = JsonContent.Create(new { Cpf = "12345678909", BirthDate = birthDate, Cnpj = cnpj }) };
            request.Headers.Add("X-Api-Key", key);
            request.Headers.Add("X-Subscription", raId.ToString());
            var response = await host.GetTestClient().SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return (await response.Content.ReadFromJsonAsync<RfbQueryResponse>())!;
        }

        // Four queries make five registry calls: known and wrongDate make one each, member makes
        // two, and stranger makes one because 99888777000100 fails the organization check.
        var known = await queryAsync("1980-01-02");
        var wrongDate = await queryAsync("1980-01-03");
        var member = await queryAsync("1980-01-02", "11222333000181");
        var stranger = await queryAsync("1980-01-02", "99888777000100");

        Assert.True(known.Approved);
        Assert.Equal("FULANO DE TAL", known.Name);
        Assert.False(wrongDate.Approved);
        Assert.Equal("06", wrongDate.ReturnCode);
        Assert.True(member.Approved);
        Assert.False(stranger.Approved);
        // The person is queried after the organization only when the organization check passes.
        Assert.Equal(5, registry.Calls.Count);
    }
}
