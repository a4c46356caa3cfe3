/*
 * Declares start-up contracts: an internal async starter, a synchronous initializer, and a builder
 * that pairs the service collection with an ApplicationManager.
 */
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Spa.Engine;

internal interface IApplicationStarter
{
    Task StartAsync();
}

public interface IApplicationInitializer
{
    void Run();
}

public interface IMelsanoSpaBuilder
{
    IServiceCollection Services { get; }
    ApplicationManager AppManager { get; }
}
