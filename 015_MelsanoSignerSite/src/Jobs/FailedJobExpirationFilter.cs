using Hangfire.States;
using Hangfire.Storage;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// Sets the expiration timeout on Hangfire jobs only when they transition to FailedState.
/// Once the retry limit of a job is exhausted, Hangfire moves it into FailedState and this
/// filter applies the configured expiration, so the job stays visible in the dashboard's
/// Failed tab until that timeout elapses.
/// </summary>
public class FailedJobExpirationFilter : IApplyStateFilter
{
    private readonly TimeSpan expiration;

    public FailedJobExpirationFilter(TimeSpan expiration)
    {
        // A zero or negative expiration is rejected when the filter is built, not when a job
        // fails.
        if (expiration <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(expiration), expiration,
                "Expiration must be a positive TimeSpan.");
        this.expiration = expiration;
    }

    public void OnStateApplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
    {
        // Other states keep the expiration Hangfire gives them; a failed job expires only through
        // this timeout.
        if (ShouldExpire(context.NewState))
            context.JobExpirationTimeout = expiration;
    }

    public void OnStateUnapplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
    {
    }

    /// <summary>
    /// Public and static so the rule can be checked without a filter instance.
    /// </summary>
    public static bool ShouldExpire(IState state) => state is FailedState;
}
