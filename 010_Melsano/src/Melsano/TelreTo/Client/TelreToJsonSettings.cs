using Newtonsoft.Json;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Provides the default <see cref="JsonSerializerSettings" /> used by the TelreTo client for API
    /// communication. Treat the returned instance as immutable: always create a modified copy before
    /// changing any of its properties.
    /// </summary>
    public static class TelreToJsonSettings
    {
        /// <summary>
        /// Creates the <see cref="JsonSerializerSettings" /> used by the TelreTo client.
        /// These properties affect the deserialization of API models.
        /// </summary>
        public static JsonSerializerSettings CreateClientSettings()
        {
            // A new instance is built on every call, so each caller's modified copy affects no
            // other caller.
            var settings = new JsonSerializerSettings
            {
                // Register the TimeSpan Milliseconds converter support
                Converters = {
                    new Melsano.TelreTo.Api.TimeSpanMillisecondsConverter(),
                    new BioSessionModelConverter()
                },
                NullValueHandling = NullValueHandling.Ignore
            };

            return settings;
        }
    }
}
