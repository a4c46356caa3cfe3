/*
 * Reads and writes notification provider rows stored per channel through the shared EF Core
 * context. A channel enum is turned into its stored code by EnumEncoding.GetCode before any
 * channel filter. Some queries skip soft-deleted rows or rows created from the UI, and the
 * overrides and version-stamp reads are untracked. Add only stages an entry, while AddRangeAsync
 * also saves the context at once.
 */
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Business.Repositories;

public class NotificationProviderEntryRepository
{
private AppDbContext dbContext;

public NotificationProviderEntryRepository(AppDbContext dbContext)
{
this.dbContext = dbContext;
}

public Task<List<NotificationProviderEntry>> GetAllAsync(CancellationToken ct = default)
{
return dbContext.NotificationProviderEntries
.OrderBy(e => e.ChannelCode)
.ThenBy(e => e.Order)
.ToListAsync(ct);
}

public Task<List<NotificationProviderEntry>> GetByChannelAsync(NotificationChannel channel, CancellationToken ct = default)
{
var channelCode = EnumEncoding.GetCode(channel);
return dbContext.NotificationProviderEntries
.Where(e => e.ChannelCode == channelCode)
.OrderBy(e => e.Order)
.ToListAsync(ct);
}

public Task<NotificationProviderEntry?> GetByIdAsync(Guid id, CancellationToken ct = default)
{
return dbContext.NotificationProviderEntries
.FirstOrDefaultAsync(e => e.Id == id, ct);
}

/// <summary>
/// True when another enabled, non-deleted entry on the channel has a name in configuredNames; an
/// empty collection always gives false.
/// </summary>
public Task<bool> HasOtherEnabledAsync(
NotificationChannel channel,
Guid excludeId,
ICollection<string> configuredNames,
CancellationToken ct = default)
{
var channelCode = EnumEncoding.GetCode(channel);
return dbContext.NotificationProviderEntries.AnyAsync(e =>
e.ChannelCode == channelCode &&
e.Id != excludeId &&
e.IsEnabled &&
!e.IsDeleted &&
configuredNames.Contains(e.ProviderName),
ct);
}

/// <summary>
/// Returns non-deleted, non-UI entries whose names are not in activeNames; an empty activeNames
/// marks all such entries on the channel as stale.
/// </summary>
public Task<List<NotificationProviderEntry>> GetStaleAppSettingsEntriesAsync(
NotificationChannel channel,
ICollection<string> activeNames,
CancellationToken ct = default)
{
var channelCode = EnumEncoding.GetCode(channel);
return dbContext.NotificationProviderEntries
.Where(e =>
e.ChannelCode == channelCode &&
!e.IsCreatedFromUi &&
!e.IsDeleted &&
!activeNames.Contains(e.ProviderName))
.ToListAsync(ct);
}

/// <summary>
/// Deleted rows are not excluded, so a soft-deleted entry with this name is still found.
/// </summary>
public Task<NotificationProviderEntry?> GetByNameAsync(NotificationChannel channel, string providerName, CancellationToken ct = default)
{
var channelCode = EnumEncoding.GetCode(channel);
return dbContext.NotificationProviderEntries
.FirstOrDefaultAsync(e => e.ChannelCode == channelCode && e.ProviderName == providerName, ct);
}

public Task<List<NotificationProviderEntry>> GetConfigurationOverridesAsync(CancellationToken ct = default)
{
return dbContext.NotificationProviderEntries
.AsNoTracking()
.Where(e => !e.IsDeleted && e.ProviderType != null)
.ToListAsync(ct);
}

public async Task<NotificationProviderVersionStamp> GetVersionStampAsync(CancellationToken ct = default)
{
var rows = await dbContext.NotificationProviderEntries
.AsNoTracking()
.Select(e => new { e.Id, e.UpdatedDateUtc })
.ToListAsync(ct);

// Covers every row, deleted ones included; a missing UpdatedDateUtc counts as DateTime.MinValue.
return NotificationProviderVersionStamp.From(rows.Select(r => (r.Id, r.UpdatedDateUtc ?? DateTime.MinValue)));
}

public void Add(NotificationProviderEntry entry)
{
dbContext.NotificationProviderEntries.Add(entry);
}

public async Task AddRangeAsync(IEnumerable<NotificationProviderEntry> entries, CancellationToken ct = default)
{
dbContext.NotificationProviderEntries.AddRange(entries);
// SaveChangesAsync flushes every pending change in the context, not just these entries.
await dbContext.SaveChangesAsync(ct);
}
}
