using Melsano.Spa.Engine.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Xunit;

namespace TelreTo.Tests;

// The site's own PostgreSQL context (EngineDbContexts.cs) builds the model every job and repository
// rests on; the replay check of signature nonces runs through the site's EntitiesRepository.
public class SiteDatabaseTests
{
    [Fact]
    public async Task Postgres_context_creates_the_site_schema_and_the_nonce_replay_check_runs_on_it()
    {
        var database = $"telreto_site_{Guid.NewGuid():N}";
        var options = new DbContextOptionsBuilder<PostgresDbContext>()
            .UseNpgsql($"Host=127.0.0.1;Port=5432;Username=postgres;Database={database}")
            .Options;
        await using var context = new PostgresDbContext(options);
        await context.Database.EnsureCreatedAsync();
        try
        {
            context.UsedNonces.Add(new UsedNonce { Value = "AA01", KeepUntil = DateTimeOffset.UtcNow.AddMinutes(5) });
            context.UsedNonces.Add(new UsedNonce { Value = "BB02", KeepUntil = DateTimeOffset.UtcNow.AddMinutes(-5) });
            await context.SaveChangesAsync();

            var repository = new EntitiesRepository(context, Options.Create(new ParentConfig()), new HttpContextAccessor(), null!);

            Assert.True(await repository.CheckNonceUsedRecentlyAsync("AA01"));
            // a nonce kept only until a past date may be used again
            Assert.False(await repository.CheckNonceUsedRecentlyAsync("BB02"));
            Assert.False(await repository.CheckNonceUsedRecentlyAsync("CC03"));
        }
        finally
        {
            await context.Database.EnsureDeletedAsync();
        }
    }
}
