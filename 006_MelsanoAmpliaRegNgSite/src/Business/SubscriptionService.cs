/*
 * Applies status actions to subscriptions (service places, certification and registration
 * authorities) and keeps the authorization cache in step. CreateActionAsync first checks that the
 * subscription can be updated and that a reason is given. It then uses the subscription's own Can*
 * flag to allow one status change, records an event, stamps the update time, saves, and only then
 * refreshes the cache. ValidateCanUpdate and getSubscriptionTypeName supply the shared checks and
 * the wording of error messages.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;


namespace Melsano.AmpliaRegNg.Site.Business;

/// <summary>
/// Specific service methods for subscriptions.
/// </summary>
public class SubscriptionService
{
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ITimeProvider timeProvider;
    private readonly SubscriptionCache subscriptionCache;

    public SubscriptionService(
        AppDbContext dbContext,
        ModelConverter mc,
        EntitiesRepository entitiesRepository,
        ITimeProvider timeProvider,
        SubscriptionCache subscriptionCache)
    {
        this.dbContext = dbContext;
        this.mc = mc;
        this.entitiesRepository = entitiesRepository;
        this.timeProvider = timeProvider;
        this.subscriptionCache = subscriptionCache;
    }

    /// <summary>
    /// Puts the subscription as now stored into the cache the authorization reads, so a created or
    /// changed one counts for its agents' access at once.
    /// </summary>
    public async Task RefreshCachedAsync(Guid id)
    {
        // Update with null runs before GetAsync, and the value GetAsync returns is discarded, so
        // the read is made only for its effect on the cache.
        subscriptionCache.Update(id, null);
        await subscriptionCache.GetAsync(id);
    }

    public async Task CreateActionAsync(Subscription subscription, SubscriptionActionRequest request, User user)
    {
        ValidateCanUpdate(subscription);
        // A reason may be left empty only when the subscription is currently Blocked; for any
        // other status an empty or null reason is rejected before anything changes.
        if (string.IsNullOrEmpty(request.Reason) && subscription.Status != SubscriptionStatus.Blocked)
        {
            throw new ApiException(ErrorCodes.ReasonIsRequired, "Reason is required");
        }

        // Computed before the switch, so an unknown subscription subtype throws here even when the
        // action itself would be allowed.
        var subscriptionType = getSubscriptionTypeName(subscription);

        // Each action checks its own flag and sets one status; Enable and ApproveAccreditation
        // both end at Released, so a subscription with CanEnable true moves to Released. A false
        // flag or an unknown action type throws before the status is touched, and nothing is
        // saved.
        switch (request.Type)
        {
            case SubscriptionActionTypes.CancelAccreditation:
                if (!subscription.CanCancelAccreditation)
                {
                    throw new ApiException(ErrorCodes.InvalidOperation, $"Cannot cancel accreditation of {subscriptionType} with status {subscription.Status}");
                }

                subscription.Status = SubscriptionStatus.CancelledAccreditation;
                break;

            case SubscriptionActionTypes.Disable:
                if (!subscription.CanDisable)
                {
                    throw new ApiException(ErrorCodes.InvalidOperation, $"Cannot disable {subscriptionType} with status {subscription.Status}");
                }

                subscription.Status = SubscriptionStatus.Disabled;
                break;

            case SubscriptionActionTypes.Enable:
                if (!subscription.CanEnable)
                {
                    throw new ApiException(ErrorCodes.InvalidOperation, $"Cannot enable {subscriptionType} with status {subscription.Status}");
                }

                subscription.Status = SubscriptionStatus.Released;
                break;

            case SubscriptionActionTypes.ApproveAccreditation:
                if (!subscription.CanApproveAccreditation)
                {
                    throw new ApiException(ErrorCodes.InvalidOperation, $"Cannot approve accreditation of {subscriptionType} with status {subscription.Status}");
                }

                subscription.Status = SubscriptionStatus.Released;
                break;
            case SubscriptionActionTypes.Suspend:
                if (!subscription.CanSuspend)
                {
                    throw new ApiException(ErrorCodes.InvalidOperation, $"Cannot suspend {subscriptionType} with status {subscription.Status}");
                }

                subscription.Status = SubscriptionStatus.Suspended;
                break;
            default:
                throw new ApiException(ErrorCodes.InvalidOperation, $"Invalid subscription action {request.Type}");
        }

        // The event comes from the subscription for the requested action type and carries the
        // reason as its details; it is added before SaveChangesAsync below.
        entitiesRepository.AddEvent(user, subscription.GetEvent(request.Type), subscription, details: request.Reason);

        subscription.UpdateDate = timeProvider.Now;

        await dbContext.SaveChangesAsync();
        // Runs after the save, so the cache is refreshed from the new status as stored rather than
        // the one before the change.
        await RefreshCachedAsync(subscription.Id);
    }
    
    /// <summary>
    /// Public so callers can run the same CanUpdate check before other changes; it throws an
    /// ApiException with SubscriptionCannotBeUpdated naming the kind, id and status.
    /// </summary>
    public void ValidateCanUpdate(Subscription subscription)
    {
        if (!subscription.CanUpdate)
        {
            var subscriptionType = getSubscriptionTypeName(subscription);
            throw new ApiException(
                ErrorCodes.SubscriptionCannotBeUpdated,
                $"Unable to update {subscriptionType} ({subscription.Id}) with status {subscription.Status}");
        }
    }
    
    
    /// <summary>
    /// Maps the three known subtypes to a phrase with an article for error messages; any other
    /// subtype throws a plain Exception, not an ApiException.
    /// </summary>
    private string getSubscriptionTypeName(Subscription subscription)
    {
        string subscriptionType;
        switch (subscription)
        {
            case ServicePlace:
                subscriptionType = "a service place";
                break;
            case CertificationAuthority:
                subscriptionType = "a certification authority";
                break;
            case RegistrationAuthority:
                subscriptionType = "a registration authority";
                break;
            default:
                throw new Exception($"Invalid subscription type {subscription}");
        }

        return subscriptionType;
    }
}
