/*
 * Checks, against a freshly migrated PostgreSQL database, that the notification attempt repository
 * reports at most one entry per provider: the time of that provider's authentication failure
 * inside the window that starts at a cutoff. The test stages four attempts on one notification and
 * saves them. It then queries from the cutoff and expects only the provider whose authentication
 * failure falls inside that window.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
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
        // Dropping and re-migrating gives every run an empty schema, so attempts left by earlier
        // runs cannot add entries to the result.
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var notification = new Notification { Id = Guid.NewGuid(), Recipient = "a@example.com", Subject = "s", Content = "c", CreationDate = DateTimeOffset.UtcNow };
        db.Notifications.Add(notification);
        var since = DateTimeOffset.UtcNow.AddHours(-1);
        var first = since.AddMinutes(10);
        // The COMB provider from RT.Comb generates the Guids of the staged attempt rows.
        var repository = new NotificationAttemptRepository(db, new PostgreSqlCombProvider());

        // smtp-a fails on authentication at cutoff+10 min and on something else at +15. smtp-b
        // succeeds. smtp-c fails on authentication 5 min before the cutoff. Only smtp-a's +10
        // failure should be reported: the later non-authentication failure does not replace it,
        // and smtp-c's failure lies outside the window.
        repository.Stage(notification.Id, [
            new ProviderAttemptData("smtp-a", NotificationChannel.Email, false, null, "535 auth", first, NotificationFailureKind.Authentication),
            new ProviderAttemptData("smtp-a", NotificationChannel.Email, false, null, "timeout", first.AddMinutes(5), NotificationFailureKind.Other),
            new ProviderAttemptData("smtp-b", NotificationChannel.Email, true, "m1", null, first.AddMinutes(6)),
            new ProviderAttemptData("smtp-c", NotificationChannel.Email, false, null, "535 auth", since.AddMinutes(-5), NotificationFailureKind.Authentication),
        ]);
        // The notification and its staged attempts are written here, before the query reads them
        // back.
        await db.SaveChangesAsync();

        var failures = await repository.GetLastAuthenticationFailureByProviderAsync(since);

        var only = Assert.Single(failures);
        Assert.Equal(new NotificationProviderKey(NotificationChannel.Email, "smtp-a"), only.Key);
        // Times are compared in whole seconds because PostgreSQL timestamps keep microseconds
        // while DateTimeOffset keeps 100 ns ticks, so an exact round trip can differ.
        Assert.Equal(first.ToUnixTimeSeconds(), only.Value.ToUnixTimeSeconds());
    }
}
