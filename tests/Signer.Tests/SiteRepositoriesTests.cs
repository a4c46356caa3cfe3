/*
 * Runs two site repository queries against a freshly migrated PostgreSQL database. The first asks
 * for the last authentication failure of each notification provider since a cut-off time. The
 * second searches events by document name. Each test uses its own database name, and drops and
 * re-migrates that database first, so rows left by earlier runs or by other tests never reach its
 * assertions.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using RT.Comb;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The site's repositories on PostgreSQL (migrated with the site's PostgreSQL migrations).
/// </summary>
public class SiteRepositoriesTests
{
    [Fact]
    public async Task LastAuthenticationFailureIsKeptPerProvider()
    {
        using var db = SiteDatabaseTests.NewContext("signer_attempts");
        // Dropping before migrating gives an empty schema; migrating alone would keep rows from a
        // previous run.
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var notification = new Notification { Id = Guid.NewGuid(), Recipient = "a@example.com", Subject = "s", Content = "c", CreationDate = DateTimeOffset.UtcNow };
        // The attempts staged below belong to this notification, and one save writes the
        // notification and its attempts together.
        db.Notifications.Add(notification);
        var since = DateTimeOffset.UtcNow.AddHours(-1);
        var first = since.AddMinutes(10);
        var repository = new NotificationAttemptRepository(db, new PostgreSqlCombProvider());

        // Trace with cut-off since: smtp-a fails authentication at since+10 and then times out at
        // since+15, which is not an authentication failure, so since+10 is its answer. smtp-b
        // succeeds. smtp-c fails authentication 5 minutes before the cut-off, so it is left out.
        // This leaves one entry.
        repository.Stage(notification.Id, [
            new ProviderAttemptData("smtp-a", NotificationChannel.Email, false, null, "535 auth", first, NotificationFailureKind.Authentication),
            new ProviderAttemptData("smtp-a", NotificationChannel.Email, false, null, "timeout", first.AddMinutes(5), NotificationFailureKind.Other),
            new ProviderAttemptData("smtp-b", NotificationChannel.Email, true, "m1", null, first.AddMinutes(6)),
            new ProviderAttemptData("smtp-c", NotificationChannel.Email, false, null, "535 auth", since.AddMinutes(-5), NotificationFailureKind.Authentication),
        ]);
        // The query reads the database, so the staged rows must be saved before it runs.
        await db.SaveChangesAsync();

        var failures = await repository.GetLastAuthenticationFailureByProviderAsync(since);

        var only = Assert.Single(failures);
        Assert.Equal(new NotificationProviderKey(NotificationChannel.Email, "smtp-a"), only.Key);
        // Compares whole seconds, so a loss of sub-second precision on the round trip to
        // PostgreSQL does not fail the check.
        Assert.Equal(first.ToUnixTimeSeconds(), only.Value.ToUnixTimeSeconds());
    }

    [Fact]
    public async Task EventsAreFoundByATermWrittenWithCapitals()
    {
        using var db = SiteDatabaseTests.NewContext("signer_event_search");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var sub = new Subscription { Id = Guid.NewGuid(), Name = "Org" };
        var ana = new User { Id = Guid.NewGuid(), Name = "Ana", EmailAddress = "ana@example.com" };
        db.AddRange(sub, ana);
        db.Add(Melsano.Spa.Engine.Entities.Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles>.Create(
            ana, EventTypes.CreateUser, EntityTypes.User, ana.Id, new Melsano.Spa.Engine.SubscriptionSpecifier(sub.Id), "Contract of Ana"));
        await db.SaveChangesAsync();
        // Only the name formatter and the option arguments are real. The null! arguments must not
        // be dereferenced on the search path, or the test throws.
        var mc = new ModelConverter(null!, new SocialNameFormatter(Options.Create(new SocialNameConfig())), null!,
            Options.Create(new Melsano.Spa.Engine.Configuration.GeneralConfig()), null!, null!, Options.Create(new Melsano.Spa.Engine.Configuration.OidcConfig()), null!, null!,
            Options.Create(new VisualRepresentationConfig()));
        // A minimal container with logging and localization is enough to resolve the localizer the
        // repository needs.
        var localizer = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider().GetRequiredService<IStringLocalizer<Melsano.Signer.Site.Business.BusinessService>>();
        var repository = new EventRepository(db, mc, null!, localizer, new Melsano.Signer.Site.Business.ExceptionBuilder(null!));

        // The term "Contract", written with a capital, is searched within the subscription.
        var found = await repository.SelectByDocumentNameAsync(new Melsano.Spa.Api.PaginatedSearchParams { Q = "Contract" }, sub.Id, null);

        Assert.Equal("Contract of Ana", Assert.Single(found.Items).Details);
    }
}
