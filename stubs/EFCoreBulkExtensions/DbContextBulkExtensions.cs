// Stands in for the EFCore.BulkExtensions package (not served here): BulkInsertAsync as the
// TelreTo site (091, Services/Bio/BioEnrollmentBatchService) calls it.
using Microsoft.EntityFrameworkCore;

namespace EFCore.BulkExtensions;

public static class DbContextBulkExtensions
{
	/// <summary>
	/// Inserts the given entities in one round of the context, inside the caller's transaction if
	/// any. As a bulk insert, only the listed rows are written: their navigations are not followed,
	/// and the entities are left untracked afterwards.
	/// </summary>
	public static async Task BulkInsertAsync<T>(this DbContext context, IList<T> entities, CancellationToken cancellationToken = default)
		where T : class
	{
		if (entities.Count == 0)
		{
			return;
		}
		var autoDetectChanges = context.ChangeTracker.AutoDetectChangesEnabled;
		// Without change detection, SaveChanges writes only the entries marked here and does not
		// pick up entities reachable through their navigations.
		context.ChangeTracker.AutoDetectChangesEnabled = false;
		try
		{
			foreach (var entity in entities)
			{
				context.Entry(entity).State = EntityState.Added;
			}
			await context.SaveChangesAsync(cancellationToken);
		}
		finally
		{
			foreach (var entity in entities)
			{
				context.Entry(entity).State = EntityState.Detached;
			}
			context.ChangeTracker.AutoDetectChangesEnabled = autoDetectChanges;
		}
	}
}
