/*
 * Integration tests that start the site with validation across registration authorities switched
 * on, create orders through the API, then move them between authorities directly in the database
 * to check how the validation checkup answers. Each test gets its own host and seeded Brazilian
 * authorities from InitializeAsync; DisposeAsync stops that host. Every request goes through
 * sendAsync, so all calls carry the seeded authority's subscription whatever order they address.
 */
using System.Net.Http.Json;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The validation checkup's rules where the site allows validation across registration authorities
/// (Order:AllowValidationAcrossRegistrationAuthorities): only blank orders waiting validation, only within the
/// certification authority.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgValidationAcrossTests : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync before any test method runs; the null-forgiving default only
    /// satisfies the compiler.
    /// </summary>
    IHost host = null!;
    /// <summary>
    /// The seeded registration authority and certificate type; every order and every request
    /// subscription in this class refers to them.
    /// </summary>
    Guid raId, typeId;

    public async Task InitializeAsync()
    {
        host = await RegNgSite.ServeAsync("--Order:AllowValidationAcrossRegistrationAuthorities=true");
        using var scope = host.Services.CreateScope();
        (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
    }

    public Task DisposeAsync() => RegNgSite.StopAsync(host);

    async Task<HttpResponseMessage> sendAsync(string apiKey, HttpMethod method, string path, object? body = null)
    {
        // A null body sends the request with no content at all rather than an empty JSON payload.
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Add("X-Api-Key", apiKey);
        // The subscription header is always the seeded authority, even when the order has been
        // moved to another authority.
        request.Headers.Add("X-Subscription", raId.ToString());
        return await host.GetTestClient().SendAsync(request);
    }

    [Fact]
    public async Task ValidationCheckupAcrossAuthorities_ABlankOrderOfTheSameCertificationAuthorityOnly()
    {
        // Orders are created with an electronic registration authority key, and the checkup is
        // later asked for with a general manager key.
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        var numbers = new List<string>();
        // Three identical presential orders, so that only the later database edits make them
        // differ.
        for (var i = 0; i < 3; i++)
        {
            var created = await sendAsync(sales, HttpMethod.Post, "api/brazil/orders", new OrderCreateRequest<BrazilOrderCreateParameters>
            {
                RegistrationAuthority = new AuthorityReference { Id = raId }, CertificateType = new CertificateTypeReference { Id = typeId }, IssueType = IssueTypes.Presential, Validity = new PeriodModel { Years = 1 },
                Parameters = new BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
                Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
            });
            // Numbers are kept in creation order, so index 0, 1 and 2 name the orders edited
            // below.
            numbers.Add((await created.Content.ReadFromJsonAsync<OrderCreateResponse>())!.Number);
        }
        // The orders moved to another authority of the same certification authority (a blank one waiting validation
        // and a presential one) and to an authority of another certification authority (blank).
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // SingleAsync expects the seed to have left exactly one registration authority and
            // throws otherwise; the includes load the people and certification authority reused by
            // the new entities.
            var ra = await db.RegistrationAuthorities.Include(r => r.Responsible).Include(r => r.LegalRepresentant).Include(r => r.CertificationAuthority).SingleAsync();
            RegistrationAuthority authority(string name, string cnpj, CertificationAuthority ca) => new() { Id = Guid.NewGuid(), Name = name, CorporateName = name, Cnpj = cnpj, LegalRepresentant = ra.LegalRepresentant, Responsible = ra.Responsible, EmailAddress = "ra@example.com", Phone = ra.Phone, Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", ProcessNumber = "2", Status = SubscriptionStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow, CertificationAuthority = ca };
            var otherCa = new CertificationAuthority { Id = Guid.NewGuid(), Name = "[CA] Other", CorporateName = "Other", Cnpj = "11444777000161", LegalRepresentant = ra.LegalRepresentant, Responsible = ra.Responsible, EmailAddress = "ca2@example.com", Phone = ra.Phone, Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", ProcessNumber = "3", Status = SubscriptionStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow };
            // Shares the seeded authority's certification authority, unlike stranger.
            var sibling = authority("[RA] Sibling", "11444777000161", ra.CertificationAuthority);
            var stranger = authority("[RA] Stranger", "11222333000181", otherCa);
            db.AddRange(otherCa, sibling, stranger);
            // All three orders are loaded and changed in one context, so one SaveChangesAsync
            // stores the new entities and the moves together.
            var orders = await db.Orders.ToListAsync();
            (orders.Single(o => o.Number == numbers[0]).RegistrationAuthority, orders.Single(o => o.Number == numbers[0]).IssueType, orders.Single(o => o.Number == numbers[0]).Status) = (sibling, IssueTypes.Blank, OrderStatus.WaitingValidation);
            // Only the authority changes, so this order stays presential with its original status.
            orders.Single(o => o.Number == numbers[1]).RegistrationAuthority = sibling;
            (orders.Single(o => o.Number == numbers[2]).RegistrationAuthority, orders.Single(o => o.Number == numbers[2]).IssueType) = (stranger, IssueTypes.Blank);
            await db.SaveChangesAsync();
        }
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        // Web defaults plus string enum conversion, so Failure can be read when the response gives
        // enum members by name.
        var json = new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web) { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };
        // Every checkup is made with the manager key and the seeded subscription, for orders that
        // now sit under other authorities.
        async Task<ValidationCheckupResponse> checkupAsync(string number) => (await (await sendAsync(manager, HttpMethod.Get, $"api/orders/{number}/validation/checkup")).Content.ReadFromJsonAsync<ValidationCheckupResponse>(json))!;

        var blank = await checkupAsync(numbers[0]);
        var presential = await checkupAsync(numbers[1]);
        var elsewhere = await checkupAsync(numbers[2]);

        // The blank order waiting validation under the sibling authority gets no failure, and the
        // checkup names that authority.
        Assert.Equal(((StartValidationFailures?)null, "[RA] Sibling"), (blank.Failure, blank.RegistrationAuthorityName));
        Assert.Equal(StartValidationFailures.InvalidIssueType, presential.Failure);
        // A blank order is still refused when its authority belongs to another certification
        // authority.
        Assert.Equal(StartValidationFailures.DenyValidationAcrossCertificationAuthorities, elsewhere.Failure);
    }
}
