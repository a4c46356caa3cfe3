/*
 * Resolves a CA's certificate or certificate chain by repository name. It checks
 * CACertificateCache first, and on a miss it looks up the CA entity by name and reads from
 * ICACertificateStore. The name is normalized before both the cache lookup and the repository
 * lookup, so one cache key serves every spelling that normalizes to the same value. Whatever the
 * store path returns, including null for an unknown CA, is written back to the cache.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Services;

/// <summary>
/// Gets CA certificates. First tries the cache, its a miss tries the store
/// </summary>
public class CACertificateAccessor
{
    private readonly CACertificateCache caCertCache;
    private readonly ICACertificateStore caCertStore;
    private readonly EntitiesRepository entitiesRepository;



    public CACertificateAccessor(
        CACertificateCache caCertCache,
        ICACertificateStore caCertStore,
        EntitiesRepository entitiesRepository)
    {
        this.caCertCache = caCertCache;
        this.caCertStore = caCertStore;
        this.entitiesRepository = entitiesRepository;
    }


    public async Task<byte[]> GetAsync(string repositoryName)
    {
        repositoryName = Util.NormalizeCARepositoryName(repositoryName);

        if (caCertCache.TryGet(repositoryName, out byte[] value))
        {
            return value;
        }

        var ca = await entitiesRepository.GetCAByNameAsync(repositoryName);

        // An unknown name yields null, and that null is cached too, so repeat requests for it skip
        // the repository until the entry expires.
        value = ca != null 
            ? await caCertStore.GetAsync(ca) 
            : null;

        caCertCache.Put(repositoryName, value);

        return value;
    }

    public async Task<byte[]> GetChainAsync(string repositoryName)
    {
        repositoryName = Util.NormalizeCARepositoryName(repositoryName);

        if (caCertCache.TryGetChain(repositoryName, out byte[] value))
        {
            return value;
        }

        var ca = await entitiesRepository.GetCAByNameAsync(repositoryName);

        value = ca != null
            ? await caCertStore.GetChainAsync(ca)
            : null;

        caCertCache.PutChain(repositoryName, value);

        return value;
    }
}
