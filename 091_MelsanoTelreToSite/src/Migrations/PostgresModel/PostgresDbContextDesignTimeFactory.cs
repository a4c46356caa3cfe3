using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Melsano.TelreTo.Site.Migrations.PostgresModel;

/// <summary>
/// Used only by the EF Core tools to make the PostgreSQL migration of the site's model (no database
/// is contacted).
/// </summary>
internal class PostgresDbContextDesignTimeFactory : IDesignTimeDbContextFactory<PostgresDbContext>
{
    public PostgresDbContext CreateDbContext(string[] args)
        => new PostgresDbContext(new DbContextOptionsBuilder<PostgresDbContext>().UseNpgsql("Host=localhost").Options);
}
