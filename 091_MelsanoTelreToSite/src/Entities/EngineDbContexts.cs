/*
 * Provides Entity Framework contexts for SQL Server and PostgreSQL that share the AppDbContext
 * model; each one only passes its typed options and model building to the base class.
 */
#nullable disable

using Melsano.TelreTo.Site.Classes.Bio;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Melsano.TelreTo.Site.Entities;

public class SqlServerDbContext : AppDbContext
{
	public SqlServerDbContext(DbContextOptions<SqlServerDbContext> options) : base(options) { }

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		base.OnModelCreating(modelBuilder);
	}
}

public class PostgresDbContext : AppDbContext
{
	public PostgresDbContext(DbContextOptions<PostgresDbContext> options) : base(options) { }

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		base.OnModelCreating(modelBuilder);
	}
}
