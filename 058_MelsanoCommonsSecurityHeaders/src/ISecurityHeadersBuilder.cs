/*
 * Gives access to an IServiceCollection for registering further services.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.SecurityHeaders;

public interface ISecurityHeadersBuilder
{
    IServiceCollection Services { get; }
}
