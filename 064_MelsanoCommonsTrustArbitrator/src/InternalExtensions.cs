/*
 * Looks up a service in an IServiceCollection during setup, before any container is built, so
 * configurator instances registered earlier can be found and changed.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;



namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Internal extension methods.
    /// </summary>
    internal static class InternalExtensions
    {
        #region IServiceCollection
        // Copied from https://github.com/aspnet/AspNetCore/blob/master/src/Mvc/Mvc/src/DependencyInjectionExtensions.cs#L24
        public static T? GetService<T>(this IServiceCollection services)
        {
            // LastOrDefault picks the most recent registration for T, matching how the container
            // resolves a single service when several are added.
            var serviceDescriptor = services.LastOrDefault(d => d.ServiceType == typeof(T));

            // Only instance registrations give a value; a descriptor registered by type or
            // factory, or no match at all, yields null.
            return (T?)serviceDescriptor?.ImplementationInstance;
        }
        #endregion IServiceCollection
    } //-- class InternalExtensions
}
