using Melsano.Amplia.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Melsano.Amplia.Site.Migrations;

/// <summary>
/// Used only by the EF Core tools to create the PostgreSQL migration of the model (no database is contacted).
/// </summary>
internal class PostgresDbContextDesignTimeFactory : IDesignTimeDbContextFactory<PostgresDbContext>
{
	public PostgresDbContext CreateDbContext(string[] args)
		=> new PostgresDbContext(new DbContextOptionsBuilder<PostgresDbContext>().UseNpgsql("Host=localhost").Options);
}
