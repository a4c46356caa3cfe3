using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Melsano.AmpliaRegNg.Site.Entities;

/// <summary>
/// To enable unit tests, we will need a DbContext with no dependency on the database.
/// </summary>
public interface IAppDbContext
{
    DbSet<Order> Orders { get; set; }
    DbSet<EmailUnsubscribeRequest> EmailUnsubscribeRequests { get; set; }
    DbSet<Notification> Notifications { get; set; }

    /// <summary>
    /// This is the Entity Framework change-tracking entry for the entity.
    /// </summary>
    Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;

    void SetDetached(object entity);

    void AddRange(params object[] entities);
    /// <summary>
    /// Entity Framework returns the number of state entries written. The cancellation token is
    /// optional.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    void ClearChanges();
}
