/*
 * Reads reminder rows for flow actions, either by a single flow action id, by a batch of ids, or
 * as a capped, due-first batch for a scheduling round. The batch query loads each reminder's flow
 * action with it, and its size comes from the reminder settings read once in the constructor.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories;

public class ReminderRepository
{
    private readonly AppDbContext dbContext;
    private readonly ReminderConfig reminderConfig;

    public ReminderRepository(AppDbContext dbContext, IOptions<ReminderConfig> reminderConfig)
    {
        this.dbContext = dbContext;
        this.reminderConfig = reminderConfig.Value;
    }

    public async Task<Reminder> SelectByFlowActionIdAsync(Guid id)
    {
        // Returns null when the flow action has no reminder; if several match, the first row the
        // database returns is used.
        var reminder = await dbContext.Reminders.FirstOrDefaultAsync(r => r.FlowActionId == id);
        return reminder;
    }

    public async Task<List<Reminder>> SelectByFlowActionIdsAsync(IEnumerable<Guid> ids, CancellationToken ct = default)
    {
        // The id collection is sent to the database as a set filter, so an empty collection gives
        // an empty list.
        var reminders = await dbContext.Reminders.Where(r => ids.Contains(r.FlowActionId)).ToListAsync(ct);
        return reminders;
    }

    public async Task<List<Reminder>> SelectUntilTomorrowAsync()
    {
        // The cutoff is one day past the current time, so reminders already overdue are also
        // included.
        var endDate = DateTimeOffset.Now.AddDays(1);

        // Ordering by next notification before taking the configured maximum means the
        // earliest-due reminders come first, and anything past the cap waits for a later round.
        var reminders = await dbContext.Reminders.Include(r => r.FlowAction)
            .Where(r => r.NextNotificationUtc < endDate)
            .OrderBy(r => r.NextNotificationUtc).Take(reminderConfig.MaxNumberOfRemindersPerScheduleJobRound)
            .ToListAsync();
        return reminders;
    }
}
