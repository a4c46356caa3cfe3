/*
 * Reads and writes named string settings stored in the database, serving reads through
 * IMemoryCache keyed by the normalized name. Writes and removals only stage changes on the
 * DbContext and record which cache keys they affect. SaveChangesAsync commits those changes and
 * only then evicts the keys, so callers must call it both to persist changes and for later reads
 * to see them. Binary settings are stored as Base64 text on top of the string methods.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories
{
    public class SettingRepository
    {
        private readonly AppDbContext appDbContext;
        private readonly IMemoryCache memoryCache;
        /// <summary>
        /// Holds the normalized names touched since the last save. It is a set, so repeated writes
        /// to one setting evict it once.
        /// </summary>
        private readonly HashSet<string> pendingCacheKeys = new HashSet<string>();
        public SettingRepository(AppDbContext appDbContext, IMemoryCache memoryCache)
        {
            this.appDbContext = appDbContext;
            this.memoryCache = memoryCache;
        }

        public async Task<string?> GetAsync(string name)
        {
            // A missing setting is cached too, as null. No expiration is set, so the entry stays
            // until SaveChangesAsync evicts it or the cache drops it.
            var value = await memoryCache.GetOrCreateAsync(name.DbNormalize(), async (entry) =>
            {
                var entity = await getEntityAsync(name);

                return entity?.Value;
            });

            return value;
        }        

        public async Task<string> GetRequiredAsync(string name)
        {
            return await GetAsync(name)
                ?? throw new Exception("Required setting not found: '" + name + "'");
        }

        public async Task<byte[]?> GetBinaryAsync(string name)
        {
            var value = await GetAsync(name);

            // Convert.FromBase64String throws FormatException on text that is not valid Base64.
            return value != null ? Convert.FromBase64String(value) : null;
        }

        public async Task<byte[]> GetBinaryRequiredAsync(string name)
        {
            return await GetBinaryAsync(name)
                ?? throw new Exception("Required setting not found: '" + name + "'");
        }

        public async Task SetAsync(string name, string value)
        {
            var entity = await getEntityAsync(name);

            if (entity != null)
            {
                entity.Value = value;
            }
            else
            {
                appDbContext.Settings.Add(new Setting { Name = name.DbNormalize(), Value = value });
            }

            // Until SaveChangesAsync runs, GetAsync may still return the previously cached value.
            pendingCacheKeys.Add(name.DbNormalize());
        }

        public Task SetBinaryAsync(string name, byte[] value)
        {
            return SetAsync(name, Convert.ToBase64String(value));
        }

        public async Task ClearAsync(string name)
        {
            var entity = await getEntityAsync(name);

            if (entity != null)
            {
                appDbContext.Settings.Remove(entity);
            }

            // The key is recorded even when no row existed, so a cached null is evicted as well.
            pendingCacheKeys.Add(name.DbNormalize());
        }

        public async Task SaveChangesAsync()
        {
            await appDbContext.SaveChangesAsync();

            // Eviction happens only after a successful save. If SaveChangesAsync throws, the keys
            // stay pending and the cache keeps the old values.
            foreach (var key in pendingCacheKeys)
            {
                memoryCache.Remove(key);
            }

            pendingCacheKeys.Clear();
        }

        private Task<Setting?> getEntityAsync(string name)
        {
            return appDbContext.Settings
                .Where(s => s.Name == name.DbNormalize())
                .FirstOrDefaultAsync();
        }
    }
}
