/*
 * Loads reminder rows for flow actions, either by the reminder's id, by one or many flow action
 * ids, or as the batch that is due within the next day. The constructor reads the reminder
 * settings once, and the due-batch query takes its batch size from them.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class ReminderRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ReminderConfig reminderConfig;

        public ReminderRepository(AppDbContext dbContext, IOptions<ReminderConfig> reminderConfig)
        {
            this.dbContext = dbContext;
            this.reminderConfig = reminderConfig.Value;
        }

        /// <summary>
        /// Returns the query task directly instead of awaiting it. The result is null when no
        /// reminder has this id, and the flow action is always loaded.
        /// </summary>
        public Task<Reminder?> SelectByIdAsync(Guid id, CancellationToken ct = default, bool includeFlowActionDocument = false)
        {
            IQueryable<Reminder> query = dbContext.Reminders
                .Include(r => r.FlowAction);
            // The reminders job stops a reminder through its flow action's document.
            if (includeFlowActionDocument)
                query = query.Include(r => r.FlowAction.Document);
            return query
                .FirstOrDefaultAsync(r => r.Id == id, ct);
        }

        public async Task<Reminder?> SelectByFlowActionIdAsync(Guid id)
        {
            var entity = await dbContext.Reminders
                .FirstOrDefaultAsync(r => r.FlowActionId == id);

            return entity;
        }

        /// <summary>
        /// The id collection becomes a Contains test over FlowActionId, so an empty collection
        /// gives an empty list.
        /// </summary>
        public async Task<List<Reminder>> SelectByFlowActionIdsAsync(IEnumerable<Guid> ids, CancellationToken ct = default)
        {
            var entities = await dbContext.Reminders
                .Where(r => ids.Contains(r.FlowActionId))
                .ToListAsync(ct);

            return entities;
        }

        /// <summary>
        /// Picks reminders due before this time tomorrow, including overdue ones. For example, at
        /// 10:00 it includes every reminder due before 10:00 the next day. Reminders whose document
        /// is Paused are skipped, the earliest come first, and
        /// MaxNumberOfRemindersPerScheduleJobRound caps the batch. Global query filters are ignored
        /// here, and only the flow action is loaded, not its document.
        /// </summary>
        public async Task<List<Reminder>> SelectUntilTomorrowAsync(CancellationToken ct = default)
        {
            var endDate = DateTimeOffset.Now.AddDays(1);

            var pausedCode = EnumEncoding.GetCode(DocumentStatus.Paused);
            
            var entities = await dbContext.Reminders
                .IgnoreQueryFilters()
                .Include(r => r.FlowAction)
                .Where(r => r.NextNotificationUtc < endDate && r.FlowAction.Document.StatusCode != pausedCode)
                .OrderBy(r => r.NextNotificationUtc)
                .Take(reminderConfig.MaxNumberOfRemindersPerScheduleJobRound)
                .ToListAsync(ct);

            return entities;
        }
    }
}
