/*
 * Sets up an Entity Framework Core context for blob records, contents, uploads and segments, with
 * SQL Server and Postgres subclasses that pick their provider in OnConfiguring. The static Create
 * picks a subclass from the options' Provider string, and contexts built that way hold the options
 * and a logger factory. Contexts built from DbContextOptions hold neither. CleanupAsync needs the
 * options: it deletes expired uploads in raw-SQL batches, then purges old soft-deleted records
 * with their contents, page by page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using Melsano.Commons.BlobStorage.Database.Entities;

namespace Melsano.Commons.BlobStorage.Database
{
	internal abstract class BlobStorageDbContext : DbContext
	{
		/// <summary>
		/// Null when the context was built from DbContextOptions; the subclasses then skip their
		/// provider setup and CleanupAsync throws.
		/// </summary>
		protected readonly DatabaseBlobStorageOptions BlobStorageOptions;
		private readonly ILoggerFactory loggerFactory;

		public BlobStorageDbContext(DbContextOptions options) : base(options) { }

		protected BlobStorageDbContext(DatabaseBlobStorageOptions blobStorageOptions, ILoggerFactory loggerFactory)
		{
			this.BlobStorageOptions = blobStorageOptions;
			this.loggerFactory = loggerFactory;
		}

		public static BlobStorageDbContext Create(DatabaseBlobStorageOptions blobStorageOptions, ILoggerFactory loggerFactory)
		{
			// An empty or missing Provider falls back to SQL Server, and matching ignores case, so
			// "postgres" also picks Postgres; any other value throws.
			if(string.IsNullOrEmpty(blobStorageOptions.Provider) || blobStorageOptions.Provider.Equals("SqlServer", StringComparison.InvariantCultureIgnoreCase))
				return SqlServerBlobStorageDbContext.Create(blobStorageOptions, loggerFactory);
			else if(blobStorageOptions.Provider.Equals("Postgres", StringComparison.InvariantCultureIgnoreCase))
				return PostgresBlobStorageDbContext.Create(blobStorageOptions, loggerFactory);
			else
				throw new FormatException($"Unrecognized database provider: '{blobStorageOptions.Provider}'");
		}

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			base.OnConfiguring(optionsBuilder);
			if(loggerFactory != null)
				optionsBuilder.UseLoggerFactory(loggerFactory);
		}

		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);
			modelBuilder.HasDefaultSchema("BlobStorage");
			// Restrict makes deleting a content row that a record still references fail instead of
			// cascading, so CleanupAsync removes the record in the same save.
			modelBuilder.Entity<BlobRecord>().HasOne<BlobContent>(r => r.Content).WithMany().OnDelete(DeleteBehavior.Restrict);
			// Folder and Name must be unique only among records that are not soft-deleted, so
			// deleted copies may share a name.
			modelBuilder.Entity<BlobRecord>().HasIndex(r => new { r.Folder, r.Name }).IsUnique().HasFilter("\"DateDeletedUtc\" IS NULL");
			// Serves the purge query, which filters and sorts on DateDeletedUtc.
			modelBuilder.Entity<BlobRecord>().HasIndex(r => r.DateDeletedUtc);
		}

		public DbSet<BlobRecord> Records { get; set; }
		public DbSet<BlobContent> Contents { get; set; }
		public DbSet<SegmentedUpload> Uploads { get; set; }
		public DbSet<BlobSegment> Segments { get; set; }

		public async Task CleanupAsync(CancellationToken ct)
		{
			if(BlobStorageOptions == null)
				throw new InvalidOperationException("Cannot call `CleanupAsync()` on instances created through dependency injection");

			// Taken once so every batch compares against the same cutoff.
			var nowUtc = DateTimeOffset.Now.UtcDateTime;
			int numDeleted;
			do
			{
				// Each pass deletes at most the first 1000 expired uploads by Id. The loop repeats
				// only while a full 1000 were deleted.
				numDeleted = await Database.ExecuteSqlInterpolatedAsync($@"
					DELETE FROM ""BlobStorage"".""Uploads""
					WHERE
						""Id"" in (SELECT ""Id"" FROM ""BlobStorage"".""Uploads"" WHERE ""ExpirationUtc"" < {nowUtc} ORDER BY ""Id"" OFFSET 0 ROWS FETCH FIRST 1000 ROWS ONLY)
						AND ""ExpirationUtc"" < {nowUtc}
				", ct);
			} while(!ct.IsCancellationRequested && 1000 == numDeleted);

			// With the default 30-day retention, records deleted more than 30 days ago are purged;
			// records with no deletion date never match the comparison.
			var purgeUntilUtc = (DateTimeOffset.Now - BlobStorageOptions.RetentionPeriod).UtcDateTime;
			List<BlobRecord> expiredBlobs;
			// With PurgePageSize 100, pages of 100, 100 and 37 make three passes; a cancelled
			// token stops the loop between pages.
			do
			{
				expiredBlobs = await Records.Where(r => r.DateDeletedUtc < purgeUntilUtc)
					.OrderBy(r => r.DateDeletedUtc)
					.Take(BlobStorageOptions.PurgePageSize)
					.ToListAsync(ct);
				if(expiredBlobs.Any())
				{
					foreach(var record in expiredBlobs)
					{
						Records.Remove(record);
						// A stub holding only the key lets the content row be deleted without
						// loading its data.
						var content = new BlobContent { Id = record.ContentId };
						Attach(content);
						Contents.Remove(content);
					}
					await SaveChangesAsync(ct);
					// Keeps tracked entities from piling up across pages.
					ChangeTracker.Clear();
				}
			} while(!ct.IsCancellationRequested && expiredBlobs.Count == BlobStorageOptions.PurgePageSize);
		}
	}

	/// <summary>
	/// With options present, it connects to SQL Server using the configured connection string and
	/// loads related data in single queries.
	/// </summary>
	internal class SqlServerBlobStorageDbContext : BlobStorageDbContext
	{
		public const string ProviderName = "SqlServer";

		public SqlServerBlobStorageDbContext(DbContextOptions<SqlServerBlobStorageDbContext> options) : base(options) { }
		protected SqlServerBlobStorageDbContext(DatabaseBlobStorageOptions blobStorageOptions, ILoggerFactory loggerFactory) : base(blobStorageOptions, loggerFactory) { }

		public static SqlServerBlobStorageDbContext Create(DatabaseBlobStorageOptions blobStorageOptions, ILoggerFactory loggerFactory)
		{
			return new SqlServerBlobStorageDbContext(blobStorageOptions, loggerFactory);
		}

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			base.OnConfiguring(optionsBuilder);
			if(BlobStorageOptions != null)
			{
				optionsBuilder.UseSqlServer(BlobStorageOptions.ConnectionString, sqlOptions =>
				{
					sqlOptions.UseQuerySplittingBehavior(QuerySplittingBehavior.SingleQuery);
				});
			}
		}
	}

	/// <summary>
	/// The same setup as the SQL Server context, but through Npgsql.
	/// </summary>
	internal class PostgresBlobStorageDbContext : BlobStorageDbContext
	{
		public const string ProviderName = "Postgres";

		public PostgresBlobStorageDbContext(DbContextOptions<PostgresBlobStorageDbContext> options) : base(options) { }
		protected PostgresBlobStorageDbContext(DatabaseBlobStorageOptions blobStorageOptions, ILoggerFactory loggerFactory) : base(blobStorageOptions, loggerFactory) { }

		public static PostgresBlobStorageDbContext Create(DatabaseBlobStorageOptions blobStorageOptions, ILoggerFactory loggerFactory)
		{
			return new PostgresBlobStorageDbContext(blobStorageOptions, loggerFactory);
		}

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			base.OnConfiguring(optionsBuilder);
			if(BlobStorageOptions != null)
			{
				optionsBuilder.UseNpgsql(BlobStorageOptions.ConnectionString, sqlOptions =>
				{
					sqlOptions.UseQuerySplittingBehavior(QuerySplittingBehavior.SingleQuery);
				});
			}
		}
	}
}
