using Hangfire;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// Hangfire stores the serialized participantsIds with the job, so a large list makes the stored
/// job data larger.
/// </summary>
[Queue("low")]
public interface ICreateContactJob
{
    /// <param name="currentAgentId">
    /// O administrador que criou o batch.
    /// </param>
    /// <param name="participantsIds">
    /// Ids dos participantes que pertencem aos Application Users (Administrators).
    /// </param>
    Task RunAsync(Guid currentAgentId, List<Guid> participantsIds, IJobCancellationToken ct);
}
