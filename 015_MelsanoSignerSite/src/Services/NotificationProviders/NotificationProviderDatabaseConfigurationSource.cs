/*
 * Registers the database configuration layer: each Build call returns a new empty provider, which
 * the loader finds among the root's providers and fills with data.
 */
using Microsoft.Extensions.Configuration;

namespace Melsano.Signer.Site.Services.NotificationProviders
{
    public class NotificationProviderDatabaseConfigurationSource : IConfigurationSource
    {
        public IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            return new NotificationProviderDatabaseConfigurationProvider();
        }
    }
}
