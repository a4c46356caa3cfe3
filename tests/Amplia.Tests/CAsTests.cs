/*
 * Tests of a seeded CA's activation state, its CRL listing and CA certificate issue, through
 * CAsController, CrlsController, CACertificatesController and EventsController. Each test seeds
 * rows with the base class's helpers, each in its own scope, then acts through controllers built
 * on a new scope. Issue stops at the PKI SDK licence, while activation, events and CRL listing
 * work without it.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.Entities;
using Melsano.Pki;
using Melsano.Amplia.Api.CACertificates;
using Crl = Melsano.Amplia.Site.Entities.Crl;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// A CA of the subscription (api/cas): its activation, chain, CRLs (api/cas/{id}/crls, api/crls) and
/// the certificates issued as CA certificates, up to where the licence stops them.
/// </summary>
public sealed class CAsTests : AmpliaHostTests
{
    protected override string[] Settings => ["--Amplia:AccessDomains=amplia.example.com"];

    [Fact]
    public async Task CAIsDeactivatedAndActivatedOnceEachAndEachChangeIsAnEvent()
    {
        var ca = await seedCAAsync("Issuing");
        using var scope = host.Services.CreateScope();
        var cas = controller<CAsController>(scope);

        // Deactivating twice in a row is refused with CAActivationStateInvalid, and the CA ends
        // active again.
        await cas.UpdateActivationState(ca.Id, new CAActivationStateModel { IsActive = false });
        var again = await Assert.ThrowsAsync<ApiException>(() => cas.UpdateActivationState(ca.Id, new CAActivationStateModel { IsActive = false }));
        await cas.UpdateActivationState(ca.Id, new CAActivationStateModel { IsActive = true });

        Assert.Equal(ErrorCodes.CAActivationStateInvalid, again.ErrorCode);
        Assert.True((await dbAsync(db => db.Set<CA>().FindAsync(ca.Id).AsTask()))!.IsActive);
        var events = await controller<EventsController>(scope).GetCAEvents(ca.Id);
        // Both lists are sorted before comparing, so exactly these two events must exist, in any
        // order.
        Assert.Equal(new[] { EventTypes.CAActivated, EventTypes.CADeactivated }.Order(), events.Select(e => e.Type).Order());
        // A new scope reads the events again, so they must be stored in the database and not only
        // held by the first scope.
        using var later = host.Services.CreateScope();
        var stored = await controller<EventsController>(later).GetCAEvents(ca.Id);
        Assert.Equal(new[] { EventTypes.CAActivated, EventTypes.CADeactivated }.Order(), stored.Select(e => e.Type).Order());
    }

    [Fact]
    public async Task CrlsOfTheCAAreListedWithAContentLink()
    {
        var ca = await seedCAAsync("Issuing");
        // The CRL row is added directly, with number 1 and an empty checksum, and no content.
        var crl = await addAsync(new Crl { CAId = ca.Id, Number = 1, DateIssued = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddDays(1), ContentChecksum = "" });
        using var scope = host.Services.CreateScope();
        var crls = controller<CrlsController>(scope);

        var list = await crls.ListFromCA(ca.Id, new PaginatedSearchParams());
        var link = (string)((JsonResult)await crls.GetContentDownloadLink(crl.Id)).Value!;

        Assert.Equal(1, Assert.Single(list.Items).Number);
        // Only the start of the link is checked: the path to the CRL's content.
        Assert.StartsWith($"/api/crls/{crl.Id}/content", link);
    }

    [Fact]
    // (A root CA, api/root-cas, is issued on its key's stored CSR, which the PKI SDK parses only with its hidden strings.)
    public async Task CACertificateIssueStopsAtTheLicenceAndARootsChainIsEmpty()
    {
        var ca = await seedCAAsync("Issuing");
        using var scope = host.Services.CreateScope();
        // Stores placeholder certificate bytes for the CA, as orderAsync in the base class does,
        // so the issue reaches the PKI SDK.
        await scope.ServiceProvider.GetRequiredService<Melsano.Amplia.Site.Services.ICACertificateStore>().PutAsync(ca.Id, [0x30, 0x00]);

        await Assert.ThrowsAsync<LicenseException>(() => controller<CACertificatesController>(scope).Issue(new IssueCACertificateRequest { CAId = ca.Id, Csr = "MAA=" }));
        // A CA of its own root has no chain items to decode.
        Assert.Empty((await controller<CAsController>(scope).GetCACertificateChain(ca.Id)).CertificateChainItens);
    }
}
