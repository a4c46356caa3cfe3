using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Melsano.AmpliaRegNg.Site.Commands;

public static class ChangeTrackerExtensions
{
    /// <summary>
    /// Undoes the changes not yet saved (added entities are detached, the others get their original
    /// values back), so that a failed save is not retried by the next one.
    /// </summary>
    public static void UndoPendingChanges(this ChangeTracker changeTracker)
    {
        foreach (var entry in changeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
        {
            if (entry.State == EntityState.Added)
            {
                entry.State = EntityState.Detached;
            }
            else
            {
                entry.CurrentValues.SetValues(entry.OriginalValues);
                entry.State = EntityState.Unchanged;
            }
        }
    }
}
