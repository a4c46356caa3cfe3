using Melsano.Psc.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Melsano.Psc.Site.Migrations;

/// <summary>
/// Used only by the EF Core tools to create the migrations of each database (no database is contacted).
/// The OpenIddict entities are added as Startup adds them.
/// </summary>
internal class PostgresDbContextDesignTimeFactory : IDesignTimeDbContextFactory<PostgresDbContext>
{
	public PostgresDbContext CreateDbContext(string[] args)
	{
		var options = new DbContextOptionsBuilder<PostgresDbContext>().UseNpgsql("Host=localhost");
		options.UseOpenIddict<PscApplication, PscAuthorization, PscScope, PscToken, Guid>();
		return new PostgresDbContext(options.Options);
	}
}

internal class SqlServerDbContextDesignTimeFactory : IDesignTimeDbContextFactory<SqlServerDbContext>
{
	public SqlServerDbContext CreateDbContext(string[] args)
	{
		var options = new DbContextOptionsBuilder<SqlServerDbContext>().UseSqlServer("Server=localhost");
		options.UseOpenIddict<PscApplication, PscAuthorization, PscScope, PscToken, Guid>();
		return new SqlServerDbContext(options.Options);
	}
}
