/*
 * Holds settings for the database blob store; the minutes and days properties read and write the
 * same TimeSpans, so setting RetentionPeriodDays to 7 makes RetentionPeriod seven days.
 */
using System;

namespace Melsano.Commons.BlobStorage.Database
{
	public class DatabaseBlobStorageOptions
	{
		public string Provider { get; set; }
		public string ConnectionString { get; set; }
		public TimeSpan SegmentedUploadTimeout { get; set; } = TimeSpan.FromMinutes(60);
		public double SegmentedUploadTimeoutMinutes { get { return SegmentedUploadTimeout.TotalMinutes; } set { SegmentedUploadTimeout = TimeSpan.FromMinutes(value); } }
		public bool SoftDeleteEnabled { get; set; }
		public TimeSpan RetentionPeriod { get; set;  } = TimeSpan.FromDays(30);
		public double RetentionPeriodDays { get { return RetentionPeriod.TotalDays; } set { RetentionPeriod = TimeSpan.FromDays(value); } }
		/// <summary>
		/// Records deleted per cleanup save.
		/// </summary>
		public int PurgePageSize { get; set; } = 100;
	}
}
