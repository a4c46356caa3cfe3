using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Empty implementation of the <c>IBioEnrollmentBatchImportHook</c> interface that does nothing for every callback.
/// </summary>
public class NoBioEnrollmentBatchImportHook : IBioEnrollmentBatchImportHook
{
	/// <inheritdoc />
	public Task BeforeVerificationAsync(System.Guid batchId)
	{
		// Completes synchronously, so awaiting callers continue without a real wait.
		return Task.CompletedTask;
	}

	/// <inheritdoc />
	public Task AfterMoveAsync(System.Guid batchId, string blobName)
	{
		// The blob name is ignored; this hook takes no action after a move.
		return Task.CompletedTask;
	}
}
