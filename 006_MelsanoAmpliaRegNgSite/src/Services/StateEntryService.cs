/*
 * Keeps string values by key in the StateEntries table. GetAsync returns null when the key has no
 * row. CreateOrUpdateAsync inserts or overwrites the value and saves at once.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class StateEntryService
    {
        private readonly AppDbContext dbContext;

        public StateEntryService(AppDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public async Task<string> GetAsync(string key)
        {
            // A null result means either no row or a row whose stored value is null; callers
            // cannot tell these apart.
            var stateEntry = await dbContext.StateEntries.Where(se => se.Key == key).FirstOrDefaultAsync();

            return stateEntry?.Value;
        }

        public async Task CreateOrUpdateAsync(string key, string value)
        {
            var stateEntry = await dbContext.StateEntries.Where(se => se.Key == key).FirstOrDefaultAsync();

            // A new entity is added for an unknown key; an existing one is changed in place and
            // picked up by change tracking.
            if (stateEntry == null)
            {
                stateEntry = new StateEntry { Key = key };
                dbContext.StateEntries.Add(stateEntry);
            }

            stateEntry.Value = value;

            // SaveChangesAsync commits every pending change tracked by this context, not only this
            // entry.
            await dbContext.SaveChangesAsync();
        }
    }
}
