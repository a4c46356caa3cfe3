namespace Melsano.Spa.Engine.Services;

/// <summary>
/// What a health check is run with: the services of the run's scope.
/// </summary>
public class HealthCheckContext
{
    public IServiceProvider Services { get; }

    public HealthCheckContext(IServiceProvider services)
    {
        Services = services;
    }
}
