/*
 * Keeps a FaceTec configuration model in memory for an hour, calling the supplied getter when no
 * entry is cached.
 */
using System;
using System.Threading.Tasks;
using Melsano.FaceTec.Api.Configuration;
using Microsoft.Extensions.Caching.Memory;

namespace Melsano.FaceTec.Client
{
    internal class FaceTecConfigCacheService
    {
        private readonly IMemoryCache memoryCache;
        private readonly TimeSpan configCacheTimeout = TimeSpan.FromHours(1);
    
        public FaceTecConfigCacheService(IMemoryCache memoryCache)
        {
            this.memoryCache = memoryCache;
        }

        public Task<FaceTecConfigModel> GetConfigAsync(Func<Task<FaceTecConfigModel>> configGetter)
        {
            // The key is the type name, so every caller shares one entry whichever getter it
            // passes.
            return memoryCache.GetOrCreateAsync(nameof(FaceTecConfigModel), async entry => {
                // Absolute expiration drops the entry an hour after creation, even if it is read
                // often.
                entry.SetAbsoluteExpiration(configCacheTimeout);
                return await configGetter();
            });            
        }
    }
}
