/*
 * Configures SQL Server storage for AppDbContext from the application configuration, passing null
 * for the base provider's other three arguments, and supplies its own COMB GUID registration.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.DataStorage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RT.Comb.AspNetCore;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// <inheritdoc cref="SqlServerDatabaseProvider{TDbContext,TErrorLogDbContext}"/>
/// </summary>
public class AppSqlServerDatabaseProvider : SqlServerDatabaseProvider<AppDbContext, SqlServerDbContext>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public AppSqlServerDatabaseProvider(IConfiguration configuration) : base(
        configuration,
        null,
        null,
        null)
    {
    }

    /// <summary>
    /// Replaces the base COMB registration with RT.Comb's SQL Server variant, which puts a SQL
    /// datetime timestamp into generated GUIDs.
    /// </summary>
    public override void AddCombProvider(IServiceCollection services)
    {
        services.AddSqlCombGuidWithSqlDateTime();
    }
}
