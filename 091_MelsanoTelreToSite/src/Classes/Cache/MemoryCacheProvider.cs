/*
 * A thread-safe in-memory cache backed by a ConcurrentDictionary. Add overwrites any existing
 * value, Get returns default(T) for a missing key, and Update replaces the whole dictionary.
 */
using System.Collections.Concurrent;

namespace Melsano.TelreTo.Site.Classes.Cache
{
    public class MemoryCacheProvider<S, T> : ICacheProvider<S, T>
    {
        /// <summary>
        /// Cache - ABRIR UMA INSTÂNCIA PARA CADA CHAVE DE CACHE
        /// </summary>
        private ConcurrentDictionary<S, T> cache { get; set; }

        public MemoryCacheProvider()
        {
            cache = new ConcurrentDictionary<S, T>();
        }

        public void Add(S key, T value)
        {
            cache.AddOrUpdate(key, value, (k, oldValue) => value);
        }

        public T Get(S key)
        {
            T value;
            cache.TryGetValue(key, out value);

            return value;
        }

        /// <summary>
        /// The given dictionary becomes the cache itself, so later changes made through either
        /// reference are seen by both.
        /// </summary>
        public void Update(ConcurrentDictionary<S, T> memoryCache)
        {
            cache = memoryCache;
        }

    }
}
