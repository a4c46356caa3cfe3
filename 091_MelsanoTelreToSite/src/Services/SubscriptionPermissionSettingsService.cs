/*
 * Reads and updates per-subscription permission settings: bio-session and video-identification
 * flags, the restricted timestamp tiers a subscription may use, and transaction limits. Each
 * update method loads the subscription through the repository, validates or adjusts the request
 * values, assigns them onto that entity, calls SaveChangesAsync on the context and returns the
 * modified subscription. Each getter pairs configured defaults with the subscription's stored
 * values in a SettingsStateModel, so a caller can show both side by side. Invalid input is
 * reported by throwing ApiException.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Classes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services;

public class SubscriptionPermissionSettingsService(
    IOptions<BioConfig> bioConfig,
    IOptions<TransactionLimitingOptions> transactionLimitingOptions,
    EntitiesRepository entitiesRepository,
    AppDbContext dbContext)
{
    private readonly IOptions<BioConfig> bioConfig = bioConfig;
    private readonly IOptions<TransactionLimitingOptions> transactionLimitingOptions = transactionLimitingOptions;
    private readonly EntitiesRepository entitiesRepository = entitiesRepository;
    private readonly AppDbContext dbContext = dbContext;


    public async Task<Subscription> UpdatePermissionsAsync(Guid subscriptionId, SubscriptionPermissionSettingsModel request)
    {
        var subscription = await entitiesRepository.GetRequiredSubscriptionAsync(subscriptionId);

        subscription.CanPerformBioSessions = request.CanPerformBioSessions;
        // Video identification can only stay true when bio sessions are permitted. The check uses
        // the value just assigned above, or the configured default if that is null. For example, a
        // request with video true and bio sessions false stores null rather than true.
        subscription.CanUseVideoIdentifications =
            SatisfyConditionForTrueOrNull(request.CanUseVideoIdentifications,
            subscription.CanPerformBioSessions ?? bioConfig.Value.DefaultCanPerformBioSessions);
        subscription.BioIdentificationsEnabled = request.BioIdentificationsEnabled;

        await dbContext.SaveChangesAsync();

        return subscription;
    }

    /// <summary>
    /// Only a true value is checked against the condition. True with a false condition becomes
    /// null, while false or null pass through unchanged. For example, (true, true) gives true,
    /// (true, false) gives null and (false, anything) gives false.
    /// </summary>
    private static bool? SatisfyConditionForTrueOrNull(bool? value, bool condition)
    {
        if (value == true)
        {
            if (!condition)
            {
                return null;
            }

            return true;
        }

        return value;
    }

    public async Task<Subscription> UpdateTimestampTierPermissionAsync(Guid subscriptionId,
        TimestampPermissionSettingsModel request)
    {
        var subscription = await entitiesRepository.GetRequiredSubscriptionAsync(subscriptionId);

        // Validate: all supplied tier names must refer to restricted tiers.
        var validTierNames = (await dbContext.TimestampTiers
            .Where(t => t.Restricted)
            .ToListAsync())
            .Select(t => t.Name)
            .ToHashSet();

        // Names must match a restricted tier exactly, so an unrestricted tier is rejected the same
        // way as an unknown one. The first bad name throws before anything is assigned or saved.
        // An empty list passes the check.
        foreach (var tierName in request.RestrictedTimestampTiersAllowed)
        {
            if (!validTierNames.Contains(tierName))
            {
                throw new ApiException(ErrorCodesV2.TimestampTierNotFound,
                    $"Timestamp tier not found or not restricted: {tierName}");
            }
        }

        // The request list replaces the stored list entirely; nothing is merged with the previous
        // value and duplicates are kept.
        subscription.RestrictedTimestampTiersAllowed = request.RestrictedTimestampTiersAllowed;

        await dbContext.SaveChangesAsync();

        return subscription;
    }

    public SettingsStateModel<SubscriptionPermissionSettingsModel> GetSubscriptionPermissionSettings(Subscription sub)
    {
        return new SettingsStateModel<SubscriptionPermissionSettingsModel>()
        {
            Default = new SubscriptionPermissionSettingsModel()
            {
                CanPerformBioSessions = bioConfig.Value.DefaultCanPerformBioSessions,
                CanUseVideoIdentifications = bioConfig.Value.DefaultCanUseVideoIdentifications,
                BioIdentificationsEnabled = bioConfig.Value.Identification.Enabled
            },
            Current = new SubscriptionPermissionSettingsModel()
            {
                CanPerformBioSessions = sub.CanPerformBioSessions,
                CanUseVideoIdentifications = sub.CanUseVideoIdentifications,
                BioIdentificationsEnabled = sub.BioIdentificationsEnabled
            }
        };
    }

    public SettingsStateModel<TimestampPermissionSettingsModel> GetTimestampPermissionSettings(Subscription subs)
    {
        // The default is an empty list, meaning no restricted tier is allowed unless it is granted
        // to the subscription.
        return new SettingsStateModel<TimestampPermissionSettingsModel>()
        {
            Default = new TimestampPermissionSettingsModel()
            {
                RestrictedTimestampTiersAllowed = new List<string>()
            },
            Current = new TimestampPermissionSettingsModel()
            {
                RestrictedTimestampTiersAllowed = subs.RestrictedTimestampTiersAllowed
            }
        };
    }

    public async Task<Subscription> UpdateTransactionLimitsAsync(Guid subscriptionId,
        TransactionLimitsSettingsModel request)
    {
        // Validation runs before the subscription is loaded, so an invalid request fails without
        // any lookup or save.
        ValidateTransactionLimits(request.TransactionLimits);

        var subscription = await entitiesRepository.GetRequiredSubscriptionAsync(subscriptionId);

        subscription.TransactionLimits = request.TransactionLimits;

        await dbContext.SaveChangesAsync();

        return subscription;
    }

    public static void ValidateTransactionLimits(Dictionary<TransactionTypesV2, int>? limits)
    {
        // A null map is accepted here and is then assigned unchanged by
        // UpdateTransactionLimitsAsync.
        if (limits is null)
        {
            return;
        }

        foreach (var (type, limit) in limits)
        {
            // Zero and positive limits are accepted. The only negative value allowed is the
            // unlimited marker constant; any other negative value throws, naming the first
            // offending transaction type.
            if (limit < 0 && limit != Constants.UnlimitedTransactionLimit)
            {
                throw new ApiException(
                    ErrorCodesV2.InvalidRequest,
                    $"{limit} is not a valid limit for transaction type {type}. Must be a non-negative integer or {Constants.UnlimitedTransactionLimit} (unlimited).");
            }
        }
    }

    public SettingsStateModel<TransactionLimitsSettingsModel> GetTransactionLimitsSettings(Subscription subscription)
    {
        // Default comes from the configured transaction-limiting options, and Current is the map
        // stored on the subscription.
        return new SettingsStateModel<TransactionLimitsSettingsModel>
        {
            Default = new TransactionLimitsSettingsModel
            {
                TransactionLimits = transactionLimitingOptions.Value.TransactionLimits
            },
            Current = new TransactionLimitsSettingsModel
            {
                TransactionLimits = subscription.TransactionLimits
            }
        };
    }
}
