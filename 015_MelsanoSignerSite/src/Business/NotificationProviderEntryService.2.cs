namespace Melsano.Signer.Site.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Melsano.Signer.Api;
    using Melsano.Signer.Api.Notifications.Providers;
    using Melsano.Signer.Site.Services;
    using Melsano.Signer.Site.Entities;
    using Melsano.Signer.Site.Classes.Notifications;
    using Melsano.Signer.Site.Business.Repositories;
    using Melsano.Commons.EmailSender;
    using Melsano.Commons.SmsSender;
    using Microsoft.Extensions.Options;
    using Microsoft.EntityFrameworkCore;


    //This class orchestrates the service of notification providers. It is responsible for ensure enabled provider entries and return them in the correct order, considering the database entry and the verification of provider configuration.
    public class NotificationProviderEntryService
    {
        readonly IOptionsMonitor<EmailSenderServicesOptions> emailSenderServicesOptions;
        readonly IOptionsMonitor<SmsSenderServicesOptions> smsSenderServicesOptions;
        readonly NotificationProviderEntryRepository notificationProviderEntryRepository;
        readonly NotificationAttemptRepository notificationAttemptRepository;
        readonly ITimeService timeService;
        readonly AppDbContext dbContext;
        readonly ModelConverter modelConverter;
        readonly ExceptionBuilder exception;


        public NotificationProviderEntryService
        (
            IOptionsMonitor<EmailSenderServicesOptions> emailSenderServicesOptions,
            IOptionsMonitor<SmsSenderServicesOptions> smsSenderServicesOptions,
            NotificationProviderEntryRepository notificationProviderEntryRepository,
            NotificationAttemptRepository notificationAttemptRepository,
            ITimeService timeService,
            AppDbContext dbContext,
            ModelConverter modelConverter,
            ExceptionBuilder exception
        )
        {
            this.emailSenderServicesOptions = emailSenderServicesOptions;
            this.smsSenderServicesOptions = smsSenderServicesOptions;
            this.notificationProviderEntryRepository = notificationProviderEntryRepository;
            this.notificationAttemptRepository = notificationAttemptRepository;
            this.timeService = timeService;
            this.dbContext = dbContext;
            this.modelConverter = modelConverter;
            this.exception = exception;
        }


        //This method returns all the provider entries registered in the database, with the success rate from the last 24 hours.
        public async Task<List<NotificationProviderEntryModel>> GetAllProviderEntriesAsync(CancellationToken ct = default)
        {
            var entries = await notificationProviderEntryRepository.GetAllAsync(ct);

            // Duplicate (channel, name) rows collapse to one key and the first row found wins;
            // ToDictionary would throw on duplicates without the grouping.
            var entryByKey = entries
                .GroupBy(e => new NotificationProviderKey(e.Channel, e.ProviderName))
                .ToDictionary(g => g.Key, g => g.First());

            // The window is the 24 hours before the current time from timeService, so a request at
            // 10:00 reports attempts made since 10:00 the previous day.
            DateTimeOffset since = (timeService.GetDateNow()).AddHours(-24);
            var statsMap = await notificationAttemptRepository.GetSuccessRateByProviderAsync(since, ct);

            // Grouping again yields one model per distinct (channel, name), in first-seen order,
            // even when the table holds duplicate rows.
            return entries
                .GroupBy(e => new NotificationProviderKey(e.Channel, e.ProviderName))
                .Select(g => g.Key)
                .Select(k => modelConverter.ToModel(k.Channel, k.ProviderName, entryByKey, statsMap))
                .ToList();
        }


        //This method returns the provider names currently enabled for the specified channel, and configured in AppSettings, ordered by the Order column; entries enabled in the database but not configured are skipped.
        public async Task<List<string>> GetEnabledProviderNamesAsync(NotificationChannel channel, CancellationToken ct = default)
        {
            var configuredNames = (channel == NotificationChannel.Email) ? getEmailSenderNames() : getSmsSenderNames();
            var entries = await notificationProviderEntryRepository.GetByChannelAsync(channel, ct);

            // With no rows for the channel yet, every configured provider is returned in
            // configuration order, so sending still works before registration has run.
            if (entries.Count == 0)
                return configuredNames;

            var configuredSet = configuredNames.ToHashSet();

            // A row that is enabled but no longer configured is skipped here, so the result can be
            // empty when every configured provider is disabled.
            return entries
                .Where(e => e.IsEnabled && configuredSet.Contains(e.ProviderName))
                .OrderBy(e => e.Order)
                .Select(e => e.ProviderName)
                .ToList();
        }


        //This method aligns the database with the configured providers: inserting missing (channel, name) rows as enabled, appended at the end of the order for their channel; and removing rows whose providers are no longer configured.
        //Re-enabling already-existing rows is an admin action and is not done here.
        public async Task EnsureProvidersRegisteredAsync(CancellationToken ct = default)
        {
            var emailNames = getEmailSenderNames();
            var smsNames = getSmsSenderNames();

            // Stale rows are removed before the existing rows are read, so a deleted provider's
            // Order never pushes new rows further back.
            await notificationProviderEntryRepository.RemoveStaleAsync(NotificationChannel.Email, emailNames, ct);
            await notificationProviderEntryRepository.RemoveStaleAsync(NotificationChannel.SMS, smsNames, ct);

            // The rows are reloaded after removal so that existingKeys and the next Order values
            // reflect what is left.
            var existing = await notificationProviderEntryRepository.GetAllAsync(ct);
            var existingKeys = existing.Select(e => new NotificationProviderKey(e.Channel, e.ProviderName)).ToHashSet();

            var toInsert = new List<NotificationProviderEntry>();
            addMissing(NotificationChannel.Email, emailNames, existing, existingKeys, toInsert);
            addMissing(NotificationChannel.SMS, smsNames, existing, existingKeys, toInsert);

            // Nothing is written when every configured provider already has a row, so repeated
            // calls at startup add no rows.
            if (toInsert.Count > 0)
                await notificationProviderEntryRepository.AddRangeAsync(toInsert, ct);
        }


        //This method stores a new order for a list of providers of the specified channel: positions sent by the caller are applied in the provided order; any other configured provider of the channel, in the database but not listed in items, follows the sent items, keep its relative order.
        public async Task ReorderAsync(NotificationChannel channel, List<NotificationProviderEntryReorderItem> items, CancellationToken ct = default)
        {
            var configuredNames = ((channel == NotificationChannel.Email) ? getEmailSenderNames() : getSmsSenderNames()).ToHashSet();

            var entries = await notificationProviderEntryRepository.GetByChannelAsync(channel, ct);
            // Rows whose provider is not configured are left out, so their ids are rejected in the
            // payload and their Order stays unchanged.
            var knownEntries = entries.Where(e => configuredNames.Contains(e.ProviderName)).OrderBy(e => e.Order).ToList();
            var byId = knownEntries.ToDictionary(e => e.Id);

            // Validation runs before any Order is changed, so a rejected payload leaves the
            // tracked entities unmodified.
            validateReorderPayload(channel, items, byId);

            var requestedIds = items.Select(i => i.Id).ToHashSet();
            var notRequested = knownEntries.Where(e => !requestedIds.Contains(e.Id)).ToList();

            foreach (var item in items)
                byId[item.Id].Order = item.Order;

            // Unlisted providers keep their previous relative order and follow the listed ones;
            // with 2 items and 3 unlisted entries, those get 2, 3 and 4.
            for (int i = 0; i < notRequested.Count; i++)
                notRequested[i].Order = items.Count + i;

            // Every change is written in one SaveChanges call, so the new order is stored either
            // all at once or not at all.
            await dbContext.SaveChangesAsync(ct);
        }


        //This method sets provider as enabled, ensuring that the requested provider is configured and that, because of disabling, another provider will remain enabled at the end of the channel.
        public async Task SetEnabledAsync(NotificationChannel channel, Guid id, bool isEnabled, CancellationToken ct = default)
        {
            var configuredNames = ((channel == NotificationChannel.Email) ? getEmailSenderNames() : getSmsSenderNames()).ToHashSet();

            var entry = await notificationProviderEntryRepository.GetByIdAsync(id, ct);

            // An id from another channel, or one whose provider is no longer configured, is
            // reported as not found, the same as a missing id.
            if (entry is null || entry.Channel != channel || !configuredNames.Contains(entry.ProviderName))
                throw exception.Api(ErrorCodes.NotificationProviderEntryNotFound, new { id, channel });

            // Only disabling is checked; enabling an entry that is already enabled just saves with
            // no change.
            if (!isEnabled)
            {
                // The check counts only configured providers of the channel, so an enabled row for
                // an unconfigured provider does not count as another enabled one.
                bool otherEnabled = await notificationProviderEntryRepository.HasOtherEnabledAsync(channel, id, configuredNames, ct);

                if (!otherEnabled)
                    throw exception.Api(ErrorCodes.LastNotificationProviderEntryDisable, null);
            }

            entry.IsEnabled = isEnabled;

            await dbContext.SaveChangesAsync(ct);
        }


        //This method checks if the reorder payload points only to configured providers of the channel; has no duplicated ids an no duplicated orders; and tha all orders are inside the ranges : 0 to (payload.Count - 1).
        void validateReorderPayload(NotificationChannel channel, List<NotificationProviderEntryReorderItem> items, Dictionary<Guid, NotificationProviderEntry> byId)
        {
            var seenIds = new HashSet<Guid>();
            var seenOrders = new HashSet<int>();

            foreach (var item in items)
            {
                // A failure throws on the first bad item, so the error reports one problem even
                // when several exist.
                if (!byId.ContainsKey(item.Id))
                    throw exception.Api(ErrorCodes.NotificationProviderEntryNotFound, new { id = item.Id, channel });

                if (!seenIds.Add(item.Id))
                    throw exception.Api(ErrorCodes.InvalidNotificationProviderReorderPayload, new { duplicateId = item.Id });

                // Orders must lie in 0 to items.Count - 1; with 3 items only 0, 1 and 2 are
                // accepted.
                if (item.Order < 0 || item.Order >= items.Count)
                    throw exception.Api(ErrorCodes.NotificationProviderOrderOutOfRange, new { id = item.Id, order = item.Order, maxOrder = items.Count - 1 });

                // Because orders are distinct and in range, the items fill positions 0 to Count -
                // 1 exactly, which leaves Count and above free for unlisted entries.
                if (!seenOrders.Add(item.Order))
                    throw exception.Api(ErrorCodes.InvalidNotificationProviderReorderPayload, new { duplicateOrder = item.Order });
            }
        }


        //This method appends each configured provider that is still missing from the database, preserving the current order of the channel and taking Order values after it.
        static void addMissing(NotificationChannel channel, List<string> configuredNames, List<NotificationProviderEntry> existing, HashSet<NotificationProviderKey> existingKeys, List<NotificationProviderEntry> toInsert)
        {
            // DefaultIfEmpty(-1) makes the first row of an empty channel get Order 0; when the
            // highest existing Order is 4, the new rows get 5, 6 and so on.
            int nextOrder = existing.Where(e => e.Channel == channel).Select(e => e.Order).DefaultIfEmpty(-1).Max() + 1;

            foreach (string name in configuredNames)
            {
                // Each missing name is appended in configuration order; a name listed twice in
                // configuration would be inserted twice, since existingKeys is not updated here.
                if (!existingKeys.Contains(new NotificationProviderKey(channel, name)))
                    toInsert.Add(new NotificationProviderEntry { Channel = channel, ProviderName = name, IsEnabled = true, Order = nextOrder++ });
            }
        }


        //This method gets the provider names configured, returning "Default" if the default named service is the current configured.
        List<string> getEmailSenderNames()
        {
            var optEmailSenderServices = emailSenderServicesOptions.CurrentValue;

            // When a default named service is set, the channel is stored under the single name
            // "Default" and any other named services are left out.
            if (!optEmailSenderServices.HasDefaultNamedService)
                return optEmailSenderServices.NamedServices;

            return new List<string> { "Default" };
        }


        //This method gets the provider names configured, returning "Default" if the default named service is the current configured.
        List<string> getSmsSenderNames()
        {
            var optSmsSenderServices = smsSenderServicesOptions.CurrentValue;

            if (!optSmsSenderServices.HasDefaultNamedService)
                return optSmsSenderServices.NamedServices;

            return new List<string> { "Default" };
        }
    }
}
