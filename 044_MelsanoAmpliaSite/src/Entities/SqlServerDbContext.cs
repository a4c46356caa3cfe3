/*
 * SQL Server version of the app context. It overrides only the CRL-due query, expressing the same
 * conditions with DATEADD in place of interval arithmetic.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Melsano.Amplia.Site.Entities
{
	public class SqlServerDbContext : AppDbContext
	{
		public SqlServerDbContext(DbContextOptions<SqlServerDbContext> options) : base(options)
		{
		}

		/// <summary>
		/// FromSqlInterpolated sends now and nextCheck as SQL parameters rather than splicing them
		/// into the text, and the result stays an IQueryable that callers can compose further.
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
					OR {nextCheck.UtcDateTime} > DATEADD(second, ""CAs"".""CrlIssuePeriodSeconds"" - ""CAs"".""CrlIssueValiditySeconds"", ""Crls"".""DateExpiresUtc"")
					OR {nextCheck.UtcDateTime} > DATEADD(second, ""CAs"".""CrlIssuePeriodSeconds"", ""Crls"".""DateIssuedUtc"")
				)
		");
	}
}
