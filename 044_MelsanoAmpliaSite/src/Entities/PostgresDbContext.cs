/*
 * PostgreSQL version of the app context. It maps User.DateOfBirth to "timestamp without time zone"
 * and implements the CRL-due query with PostgreSQL interval arithmetic.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Melsano.Amplia.Site.Entities
{
	public class PostgresDbContext : AppDbContext
	{
		public PostgresDbContext(DbContextOptions<PostgresDbContext> options) : base(options)
		{
		}

		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);
			modelBuilder.Entity<User>()
				.Property(p => p.DateOfBirth)
				.HasColumnType("timestamp without time zone");
		}

		/// <summary>
		/// Selects active CAs that have no unexpired CRL job lease and are either missing a latest
		/// CRL or past one of two deadlines: expiry plus (period − validity), or issue time plus
		/// period. For example, with period 1h and validity 2h, a CRL issued at 10:00 expiring at
		/// 12:00 is due once nextCheck is after 11:00 under both terms.
		/// </summary>
		public override IQueryable<CA> SelectCAsDueToIssueCrl(DateTimeOffset now, DateTimeOffset nextCheck)
			=> CAs
				.FromSqlInterpolated($@"
			SELECT ""CAs"".*
			FROM
				""CAs""
				LEFT JOIN ""Crls"" on ""CAs"".""LatestCrlId"" = ""Crls"".""Id""
			WHERE
				""CAs"".""IsActive"" = '1'
				AND (""CAs"".""CrlIssueJobExpiresOnUtc"" IS NULL OR {now.UtcDateTime} > ""CAs"".""CrlIssueJobExpiresOnUtc"")
				AND (
					""Crls"".""Id"" IS NULL
					OR {nextCheck.UtcDateTime} > ""Crls"".""DateExpiresUtc"" + (""CAs"".""CrlIssuePeriodSeconds"" - ""CAs"".""CrlIssueValiditySeconds"") * INTERVAL '1 second'
					OR {nextCheck.UtcDateTime} > ""Crls"".""DateIssuedUtc"" + ""CAs"".""CrlIssuePeriodSeconds"" * INTERVAL '1 second'
				)
		");
	}
}
