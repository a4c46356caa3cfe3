using System.Collections.Concurrent;

namespace Melsano.Amplia.Site.Services;

/// <summary>
/// Keeps one service per index: the first request for an entity creates its service, later requests
/// for an entity with the same index get the same instance.
/// </summary>
public abstract class ServiceFactory<TService, TEntity, TIndex>
{
    private readonly ConcurrentDictionary<TIndex, TService> services = new();

    protected abstract TIndex GetIndex(TEntity entity);

    protected abstract TService CreateService(TEntity entity);

    public TService GetService(TEntity entity)
    {
        return services.GetOrAdd(GetIndex(entity), _ => CreateService(entity));
    }
}
