using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// Interface for a repository of database entities
    /// </summary>
    public interface IEntitiesRepository
    {
        /// <summary>
        /// The current DbContext.
        /// </summary>
        public IAppDbContext Context { get; }

        /// <summary>
        /// Gets all timestamp tier records.
        /// </summary>
        IQueryable<TimestampTier> TimestampTiers { get; }

        /// <summary>
        /// Gets all timestamp provider records.
        /// </summary>
        IQueryable<TimestampProvider> TimestampProviders { get; }

        /// <summary>
        /// Gets all transaction records.
        /// </summary>
        IQueryable<Transaction> Transactions { get; }

        /// <summary>
        /// Generates a new unique entity identifier.
        /// </summary>
        Guid CreateId();

        /// <summary>
        /// Adds a new entity to the repository.
        /// </summary>
        EntityEntry AddEntity<T>(T entity);

        /// <summary>
        /// Saves all changes made in the repository.
        /// </summary>
        Task SaveChangesAsync();
    }
}
