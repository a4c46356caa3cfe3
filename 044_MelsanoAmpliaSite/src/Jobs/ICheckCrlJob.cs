using Hangfire;

namespace Melsano.Amplia.Site.Jobs;

/// <summary>
/// A contract for the job that checks if new CRL issuance is needed and issue a CRL
/// </summary>
public interface ICheckCrlJob
{
    /// <summary>
    /// Execute the job
    /// </summary>
    /// <param name="caId">the CA ID for which CRLs will be checked</param>
    /// <param name="ct">a cancellation token</param>
    [Obsolete]
    Task RunAsync(Guid caId, IJobCancellationToken ct);
}
