using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.DataMigrations
{
    /// <summary>
    /// Runs, in registration order, each data migration not yet in the migrations history (keyed by
    /// its type name) and records it with the product version that ran it.
    /// </summary>
    public class DataMigrationService(IEnumerable<IDataMigration> migrations, AppDbContext dbContext, ILogger<DataMigrationService> logger)
    {
        public async Task MigrateDataAsync()
        {
            var done = await dbContext.DataMigrationsHistory.Select(l => l.MigrationId).ToListAsync();
            foreach (var migration in migrations)
            {
                var id = migration.GetType().Name;
                if (done.Contains(id))
                {
                    continue;
                }
                logger.LogInformation("Running data migration {MigrationId}", id);
                await migration.RunAsync();
                dbContext.DataMigrationsHistory.Add(new DataMigrationLog
                {
                    MigrationId = id,
                    ProductVersion = typeof(DataMigrationService).Assembly.GetName().Version?.ToString() ?? "",
                });
                await dbContext.SaveChangesAsync();
            }
        }
    }

    public static class DataMigrationsStartup
    {
        /// <summary>
        /// Registers the data migration runner; migrations are registered as IDataMigration.
        /// </summary>
        public static void AddDataMigrations(IServiceCollection services)
        {
            services.AddScoped<DataMigrationService>();
        }
    }
}
