using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Npgsql;

namespace Microsoft.EntityFrameworkCore
{
    /// <summary>
    /// Extensions for <see cref="IQueryable" />.
    /// </summary>
    public static class EngineQueryableExtensions
    {
        /// <summary>
        /// Prepares the input <paramref name="query"/> as a no-tracking query if the input parameter <paramref name="detached"/> is <c>true</c>.
        /// </summary>
        /// <typeparam name="TEntity">The type of element of the input query.</typeparam>
        /// <param name="query">The input <see cref="IQueryable{TEntity}"/> to be prepared.</param>
        /// <param name="detached">
        /// Determines whether the input query must be prepared as a no-tracking query or not.
        /// </param>
        /// <returns>The prepared query.</returns>
        public static IQueryable<TEntity> AsNoTrackingIf<TEntity>(this IQueryable<TEntity> query, bool detached)
            where TEntity : class
        {
            // With tracking left on, the query is returned as-is, so entities still attach to the
            // change tracker.
            if (!detached)
            {
                return query;
            }

            // No-tracking results are not attached to the context, so changes made to them are not
            // saved by SaveChanges.
            return query.AsNoTracking();
        }
    }
}

namespace Microsoft.EntityFrameworkCore.Infrastructure
{
    /// <summary>
    /// Extensions to obtain the underlying <see cref="NpgsqlConnection"/> of a <see cref="DatabaseFacade"/>.
    /// </summary>
    public static class EngineDatabaseFacadeExtensions
    {
        /// <summary>
        /// Returns the underlying <see cref="NpgsqlConnection"/> for an <see cref="DatabaseFacade"/>.
        /// </summary>
        /// <param name="databaseFacade">The database facade which is coming from a <see cref="DbContext"/></param>
        /// <returns>An open database connection; use this to create commands.</returns>
        public static NpgsqlConnection OpenNpgsqlConnection(this DatabaseFacade databaseFacade)
        {
            // The connection stays owned by the DbContext; callers should not dispose it, and EF
            // Core sees it as open from here on.
            var conn = getNpgsqlConnection(databaseFacade);
            // Opening only when not already open lets the method be called repeatedly, or inside a
            // transaction the context already opened.
            if (conn.State != System.Data.ConnectionState.Open)
            {
                // Any other state, including Broken or Connecting, also leads to a call to Open.
                conn.Open();
            }

            return conn;
        }

        /// <summary>
        /// Returns the underlying <see cref="NpgsqlConnection"/> for an <see cref="DatabaseFacade"/>.
        /// </summary>
        /// <param name="databaseFacade">The database facade which is coming from a <see cref="DbContext"/></param>
        /// <returns>An open database connection; use this to create commands.</returns>
        public static async Task<NpgsqlConnection> OpenNpgsqlConnectionAsync(this DatabaseFacade databaseFacade)
        {
            // Same rules as the synchronous version; only the open call is awaited.
            var conn = getNpgsqlConnection(databaseFacade);
            if (conn.State != System.Data.ConnectionState.Open)
            {
                await conn.OpenAsync();
            }

            return conn;
        }

        private static NpgsqlConnection getNpgsqlConnection(DatabaseFacade databaseFacade)
        {
            // The DbContext must be configured for PostgreSQL, otherwise this cast fails.
            var conn = databaseFacade.GetDbConnection();

            if (conn is not NpgsqlConnection retValue)
            {
                // The exception names the provider type actually found, which shows a mismatched
                // context configuration.
                throw new InvalidOperationException($"The database facade returned a {conn.GetType()} connection (expected a {nameof(NpgsqlConnection)})");
            }

            return retValue;
        }
    }
}
