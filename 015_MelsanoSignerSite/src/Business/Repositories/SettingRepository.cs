/*
 * Looks up settings by id, by key, or by a set of keys or subscription ids. The agent id and
 * subscription id on each row decide which owner a setting belongs to. Only the id lookup throws
 * when nothing is found; the others return null or an empty list.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class SettingRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public SettingRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    public async Task<Setting> SelectByIdAsync(Guid id)
    {
        var setting = await dbContext.Settings.FirstOrDefaultAsync(s => s.Id == id);
        return setting ?? throw exception.Api(ErrorCodes.SETTING_NOT_FOUND, new { SettingId = id });
    }

    /// <summary>
    /// A null agent or subscription id matches only rows whose column is null, so calling with just
    /// a key finds the setting that has no agent or subscription; it returns null rather than
    /// throwing.
    /// </summary>
    public async Task<Setting> SelectByKeyAsync(string key, Guid? agentId = null, Guid? subscriptionId = null)
    {
        var setting = await dbContext.Settings.FirstOrDefaultAsync(
            s => s.Key == key && s.AgentId == agentId && s.SubscriptionId == subscriptionId);

        return setting;
    }
    
    public async Task<List<Setting>> SelectByKeysAndAgentIdAsync(List<string> keys, Guid? agentId = null)
    {
        // Subscription id is not filtered here, so rows for the given agent (or with no agent, by
        // default) are returned whatever their subscription.
        return await dbContext.Settings.Where(s => keys.Contains(s.Key) && s.AgentId == agentId)
            .ToListAsync();
    }

    public async Task<List<Setting>> SelectByKeySubscriptionIdsAsync(string key, List<Guid> subscriptionIds)
    {
        // Keeps only subscription-level rows: a subscription id must be present and in the list,
        // and the agent id must be null.
        return await dbContext.Settings.Where(s =>
                s.Key == key &&
                s.SubscriptionId.HasValue &&
                subscriptionIds.Contains(s.SubscriptionId.Value) && s.AgentId == null)
            .ToListAsync();
    }
}
