/*
 * Exposes the service collection and provider manager that registration code works through.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.SmsSender;
public interface ISmsSenderBuilder
{
    public IServiceCollection Services { get; }
    public SmsSenderProviderManager ProviderManager { get; }
}
