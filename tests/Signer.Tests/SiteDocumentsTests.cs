/*
 * Tests document filters, contact search and the contact job against a real PostgreSQL database.
 * Each test uses its own database, dropped and migrated from scratch first, so no run sees
 * another's rows. Entities are added through the context and saved before the queries run. The job
 * is built from a minimal service collection wrapped around that same context.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Jobs on the site's own database (migrated PostgreSQL, see <see cref="SiteDatabaseTests"/>).
/// </summary>
public class SiteDocumentsTests
{
    /// <summary>
    /// Deleting before migrating makes each test start from an empty schema even when a previous
    /// run left data behind.
    /// </summary>
    private static PostgresDbContext migrated(string database)
    {
        var db = SiteDatabaseTests.NewContext(database);
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        return db;
    }

    private static Document document(Subscription sub, User creator, string name, DocumentStatus status) => new()
    {
        Id = Guid.NewGuid(), Name = name, Key = Guid.NewGuid().ToString("N")[..10], Filename = name + ".pdf", FileSize = 1,
        MimeType = "application/pdf", ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = status,
        SignedDocument = new SignedDocument { Id = Guid.NewGuid() }, CreatedBy = creator, Subscription = sub,
    };

    [Fact]
    public void DocumentListFiltersByStatusAndName()
    {
        using var db = migrated("signer_documents");
        var sub = new Subscription { Name = "Org" };
        var ana = new User { Name = "Ana", EmailAddress = "ana@example.com" };
        db.AddRange(document(sub, ana, "contract", DocumentStatus.NotStarted), document(sub, ana, "lease", DocumentStatus.Opened),
            document(sub, ana, "old contract", DocumentStatus.Concluded), document(sub, ana, "refused", DocumentStatus.Refused));
        db.SaveChanges();
        var scope = new IdentifierScopeConfig();
        List<string> list(bool concluded, DocumentFilterStatus? status, string q = null) =>
            db.Documents.WithFilter(db, concluded, status, new AdvancedSearchParameters { Q = q }, scope).Select(d => d.Name).OrderBy(n => n).ToList();

        // Without concluded, only pending documents are listed, so refused and concluded ones are
        // dropped. With concluded set, only the concluded one appears. PendingOrRefused adds the
        // refused one back, and the term "contr" narrows the pending list to "contract".
        Assert.Equal(["contract", "lease"], list(false, null));
        Assert.Equal(["old contract"], list(true, null));
        Assert.Equal(["contract", "lease", "refused"], list(false, DocumentFilterStatus.PendingOrRefused));
        Assert.Equal(["contract"], list(false, null, "contr"));
    }

    [Fact]
    public void OrganizationContactsSearchByNameDescriptionAndIdentifier()
    {
        using var db = migrated("signer_org_contacts");
        var sub = new Subscription { Name = "Org" };
        SubscriptionContact contact(string name, string identifier, string description) => new()
        {
            Id = Guid.NewGuid(), Name = name, EmailAddress = name.Split(' ')[0].ToLowerInvariant() + "@example.com", Identifier = identifier,
            Description = description, DescriptionNormalized = description.NormalizeForSearch(), Subscription = sub,
        };
        db.AddRange(contact("Maria Souza", "11122233344", "Financeiro São Paulo"), contact("João Lima", "12345678909", "Jurídico"));
        db.SaveChanges();
        List<string> search(string term) => db.SubscriptionContacts.WithSearchTerm(term).Select(c => c.Name).ToList();

        Assert.Equal(["Maria Souza"], search("Souza"));
        // A lower-case unaccented term matches the accented description. An identifier typed with
        // dots matches the digits-only stored value, while "123@" matches nothing.
        Assert.Equal(["Maria Souza"], search("sao paulo"));
        Assert.Equal(["João Lima"], search("123.456.789"));
        Assert.Empty(search("123@"));
    }

    [Fact]
    public async Task CreateContactJobAddsEachNewUserOnce()
    {
        using var db = migrated("signer_contacts");
        var owner = new User { Name = "Owner", EmailAddress = "owner@example.com" };
        var bia = new User { Name = "Bia", EmailAddress = "bia@example.com" };
        var caio = new User { Name = "Caio", EmailAddress = "caio@example.com" };
        db.AddRange(owner, bia, caio);
        db.SaveChanges();
        // Only logging, the execution locator, the migrated context as a singleton and the contact
        // repository are registered, so the job is built and run against this test's database.
        var services = new ServiceCollection().AddLogging().AddSingleton<IExecutionLocator, ExecutionLocator>()
            .AddSingleton<AppDbContext>(db).AddScoped<ContactRepository>().BuildServiceProvider();
        var job = ActivatorUtilities.CreateInstance<CreateContactJob>(services);

        // The owner appears in the first list and the approver in both. The owner is never added
        // as their own contact and the approver is added once, leaving two contacts.
        await job.RunAsync(owner.Id, [owner.Id, bia.Id], JobCancellationToken.Null);
        await job.RunAsync(owner.Id, [bia.Id, caio.Id], JobCancellationToken.Null);

        var contacts = db.Contacts.Where(c => c.OwnerId == owner.Id).Select(c => c.UserId).ToList();
        Assert.Equal(2, contacts.Count);
        Assert.Contains(bia.Id, contacts);
        Assert.Contains(caio.Id, contacts);
    }
}
