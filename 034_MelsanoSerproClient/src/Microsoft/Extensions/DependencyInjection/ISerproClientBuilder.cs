/*
 * Builder contract whose only member exposes an IServiceCollection for registrations.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection;

public interface ISerproClientBuilder
{
    IServiceCollection Services { get; }
}
