/*
 * Applies the reminder rules through the site's ReminderService on a freshly migrated PostgreSQL
 * database, with the service and its repositories built by hand on one context. Three reminders
 * are made, each for its own document with a pending signer. Two go through UpdateReminderAsync as
 * sent at a fixed time and are then saved, and the third is postponed. The tracker is cleared
 * before the reminders are read back from the database.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The reminder rules the reminders job rests on, through the site's ReminderService on PostgreSQL:
/// a sent reminder counts down and moves by its period, the last one is removed, and one whose
/// notification could not be created is postponed without counting a send.
/// </summary>
public class SiteReminderTests
{
    [Fact]
    public async Task SentRemindersCountDownAndPostponedOnesKeepTheirCount()
    {
        using var db = SiteDatabaseTests.NewContext("signer_reminder_rules");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        // The user and subscription are not saved on their own; they are attached through the
        // documents' navigation properties and saved with the reminders.
        var user = new User { Name = "Ana", EmailAddress = "ana@example.com" };
        var sub = new Subscription { Name = "Org" };
        // Builds an opened document with a pending step-one signer for Ana, and a reminder on that
        // signer that is due now with the given count and period in days.
        Reminder reminder(int remaining, int period)
        {
            var doc = new Document
            {
                Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
                ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.Opened, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
                CreatedBy = user, Subscription = sub,
            };
            var signer = new Melsano.Signer.Site.Entities.Signer { Id = Guid.NewGuid(), Step = 1, Status = ActionStatus.Pending, User = user, Document = doc };
            var r = new Reminder { Id = Guid.NewGuid(), FlowAction = signer, RemainingNotifications = remaining, NotificationPeriodInDays = period, NextNotificationDate = DateTimeOffset.UtcNow, CreationDate = DateTimeOffset.UtcNow };
            db.Add(r);
            return r;
        }
        // going has two sends left and last has one, both with a three-day period; failed has two
        // sends left and a two-day period.
        var going = reminder(2, 3);
        var last = reminder(1, 3);
        var failed = reminder(2, 2);
        await db.SaveChangesAsync();
        var service = new ReminderService(new ReminderRepository(db, Options.Create(new ReminderConfig())), db, Options.Create(new ReminderConfig()),
            new SettingRepository(db, new ExceptionBuilder(null!)), null!, new TimeService(NullLogger<TimeService>.Instance));
        // A fixed send time, so the next date of the sent reminder is known exactly.
        var sent = new DateTimeOffset(2026, 12, 1, 9, 0, 0, TimeSpan.Zero);

        await service.UpdateReminderAsync(going, sub.Id, sent);
        await service.UpdateReminderAsync(last, sub.Id, sent);
        // The two updates are saved before PostponeAsync runs on the third reminder.
        await db.SaveChangesAsync();
        await service.PostponeAsync(failed.Id);
        // Clearing the tracker makes the reads below come from the database and not from tracked
        // entities.
        db.ChangeTracker.Clear();

        var left = await db.Reminders.ToDictionaryAsync(r => r.Id);
        // going counted down from 2 to 1, and its next date is the send time plus its 3-day
        // period.
        Assert.Equal(1, left[going.Id].RemainingNotifications);
        Assert.Equal(sent.AddDays(3), left[going.Id].NextNotificationDate);
        // last had one send left, so sending it removed the reminder.
        Assert.False(left.ContainsKey(last.Id));
        Assert.Equal(2, left[failed.Id].RemainingNotifications);
        // failed keeps its count of 2 and moves by its 2-day period from about now, allowing five
        // minutes for the run.
        Assert.InRange(left[failed.Id].NextNotificationDate, DateTimeOffset.UtcNow.AddDays(2).AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(2));
    }
}
