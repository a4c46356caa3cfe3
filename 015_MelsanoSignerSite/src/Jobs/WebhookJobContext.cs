/*
 * Hangfire server filter that records which background job is running, so webhook code further
 * down the call chain can read it through a static property without having it passed in. Before
 * the job runs, OnPerforming stores the job id, its creation time and an attempt number in an
 * AsyncLocal, which flows into the job's async continuations. OnPerformed clears it afterwards.
 * The event id is a Guid hashed from the job id, so every retry of one job yields the same event
 * id.
 */
using System.Security.Cryptography;
using System.Text;
using Hangfire.Common;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs;

#region classes

public sealed class WebhookJobContext
{
    #region attributes

    /// <summary>
    /// AsyncLocal gives each async flow its own value, so jobs running in parallel on other workers
    /// do not see each other's context.
    /// </summary>
    private static readonly AsyncLocal<WebhookJobContext?> current = new();

    #endregion attributes

    #region properties

    public static WebhookJobContext? Current
    {
        get { return current.Value; }
        internal set { current.Value = value; }
    }

    public string JobId { get; init; } = null!;
    public DateTimeOffset CreatedAt { get; init; }
    public int Attempt { get; init; }

    public Guid EventId
    {
        get { return CreateEventId(JobId); }
    }

    #endregion properties

    #region methods

    public static Guid CreateEventId(string jobId)
    {
        // The fixed prefix keeps this hash distinct from other hashes of the bare job id; only the
        // first 16 of the 32 SHA-256 bytes fit in a Guid.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes("webhook-job:" + jobId));

        return new Guid(hash.AsSpan(0, 16));
    }

    #endregion methods
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
public sealed class WebhookJobContextAttribute : JobFilterAttribute, IServerFilter
{
    #region methods

    public void OnPerforming(PerformingContext context)
    {
        WebhookJobContext.Current = new()
        {
            JobId = context.BackgroundJob.Id,
            CreatedAt = new DateTimeOffset(DateTime.SpecifyKind(context.BackgroundJob.CreatedAt, DateTimeKind.Utc)),
            Attempt = context.GetJobParameter<int>("RetryCount") + 1
        };
    }

    public void OnPerformed(PerformedContext context)
    {
        WebhookJobContext.Current = null;
    }

    #endregion methods
}

#endregion classes
