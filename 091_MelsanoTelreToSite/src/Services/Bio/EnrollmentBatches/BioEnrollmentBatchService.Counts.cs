/*
 * Builds the summary counts for one enrollment batch in one grouped database query, then adds the
 * exhausted-entry count from a separate repository call.
 */
using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches
{
	/// <summary>
	/// A service that manages bio enrollment batch processing
	/// </summary>
	public partial class BioEnrollmentBatchService
	{
		
		/// <summary>
		/// Gets the consolidated counts for a batch.
		/// </summary>
		public async Task<BioEnrollmentBatchEntryCountsModel> GetCountsAsync(Guid batchId)
		{
			// The left join keeps entries without a matching session, so they count toward Total
			// but never Successful. Grouping on a constant folds all rows into one group, which
			// yields no row when the batch is empty.
			var counts = await db.BioEnrollmentBatchEntries
				.Where(e => e.BatchId == batchId)
				.LeftJoin(
					db.Set<BioEnrollmentSession>(),
					e => e.EnrollmentId,
					session => (Guid?)session.Id,
					(e, session) => new
					{
						e.DateProcessedUtc,
						Succeeded = session != null && session.Success
					})
				.GroupBy(_ => 1)
				.Select(g => new
				{
					Total = g.Count(),
					Processed = g.Count(e => e.DateProcessedUtc != default),
					Successful = g.Count(e => e.DateProcessedUtc != default && e.Succeeded)
				})
				.SingleOrDefaultAsync();

			// Null counts mean an empty batch, so all three become zero.
			return new BioEnrollmentBatchEntryCountsModel
			{
				Total = counts?.Total ?? 0,
				Processed = counts?.Processed ?? 0,
				Successful = counts?.Successful ?? 0
			,
				Exhausted = await batchEntryRepository.CountExhaustedEntriesAsync(batchId)
			};
		}
	}
}
