using Melsano.Psc.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Melsano.Psc.Site.Migrations;

/// <summary>
/// Used only by the EF Core tools to create the PostgreSQL migration (no database is contacted). The
/// OpenIddict entities are added as Startup adds them.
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
