/*
 * Seeds one organization with Ana as a member, Bia as a user outside it, and three contacts, two
 * of which share Ana's and Bia's addresses. Checks that the repository offers each address once,
 * under the origin it ranks first.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The participants an organization's search offers (its users, contacts and other users) on PostgreSQL.
/// </summary>
public class SiteContactTests : SignerHostTests
{
    [Fact]
    public async Task AParticipantIsOfferedOnceFromItsBestOrigin()
    {
        // Ana is an organization user, which outranks her contact entry.
        await addAsync(new SubscriptionAccess { SubscriptionId = org.Id, AgentId = ana.Id, Roles = [Roles.Basic] });
        // Bia has no access to the organization, so she counts as another user.
        await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        foreach (var (name, email) in new[] { ("Ana as a contact", "ana@example.com"), ("Bia as a contact", "bia@example.com"), ("Caio", "caio@example.com") })
            await addAsync(new SubscriptionContact { Id = Guid.NewGuid(), SubscriptionId = org.Id, Name = name, EmailAddress = email, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        using var scope = host.Services.CreateScope();
        var contacts = scope.ServiceProvider.GetRequiredService<SubscriptionContactRepository>();

        var offered = await contacts.QueryDeduplicatedParticipants(org.Id, null, includeContacts: true, includeExternalUsers: true).ToListAsync();

        Assert.Equal(
            [("ana@example.com", ContactOrigin.OrganizationUser), ("bia@example.com", ContactOrigin.ExternalOrganizationUser), ("caio@example.com", ContactOrigin.Contact)],
            offered.Select(p => (p.EmailAddress, p.Origin)).OrderBy(p => p.EmailAddress));
        // Without other users, Bia is offered as the contact she also is.
        var inOrganization = await contacts.QueryDeduplicatedParticipants(org.Id, null, includeContacts: true, includeExternalUsers: false).ToListAsync();
        Assert.Equal(ContactOrigin.Contact, Assert.Single(inOrganization, p => p.EmailAddress == "bia@example.com").Origin);
        // Three addresses give three rows: no address is offered twice.
        Assert.Equal(3, inOrganization.Count);
    }
}
