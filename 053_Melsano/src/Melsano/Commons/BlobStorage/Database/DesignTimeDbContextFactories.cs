using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Melsano.Commons.BlobStorage.Database;

/// <summary>
/// Used only by the EF Core tools to create the migrations of each database provider (no database is contacted).
/// </summary>
internal class PostgresBlobStorageDbContextDesignTimeFactory : IDesignTimeDbContextFactory<PostgresBlobStorageDbContext>
{
	public PostgresBlobStorageDbContext CreateDbContext(string[] args)
		=> new(new DbContextOptionsBuilder<PostgresBlobStorageDbContext>().UseNpgsql("Host=localhost").Options);
}

internal class SqlServerBlobStorageDbContextDesignTimeFactory : IDesignTimeDbContextFactory<SqlServerBlobStorageDbContext>
{
	public SqlServerBlobStorageDbContext CreateDbContext(string[] args)
		=> new(new DbContextOptionsBuilder<SqlServerBlobStorageDbContext>().UseSqlServer("Server=localhost").Options);
}
