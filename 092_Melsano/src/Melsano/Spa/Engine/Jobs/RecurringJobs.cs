namespace Melsano.Spa.Engine.Jobs
{
	/// <summary>
	/// Enumerates recurring jobs.
	/// </summary>
	public enum RecurringJobs
	{
		/// <summary>
		/// Refreshes subscription entity in database from its parent subscription.
		/// </summary>
		SyncSubscriptions = 1,

		/// <summary>
		/// Performs cleanup of obsoleted blobs in blob storage and inserts missing ones.
		/// </summary>
		CleanupBlobStorages = 2,
	}
}
