namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Defines the FaceTec builder/fluent interface entrypoint from the <see cref="IServiceCollection"/>.
/// </summary>
public interface IFaceTecIntegrationBuilder
{
    /// <summary>
    /// Exposed so extension methods can add registrations to the same collection.
    /// </summary>
    IServiceCollection Services { get; }
}
