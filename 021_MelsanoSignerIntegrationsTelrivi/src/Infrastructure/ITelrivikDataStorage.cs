namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Infrastructure
{
    /// <summary>
    /// Represents adapter created exclusively for TELRIVIK data persistence.
    /// </summary>
    public interface ITelrivikDataStorage
    {
        /// <summary>
        /// Defines a method to store TELRIVIK session data.
        /// </summary>
        /// <param name="id">Unique id for the stored object.</param>
        /// <param name="data">Serialized <see cref="Abstractions.DTOs.TelrivikSessionData"/> object.</param>
        /// <returns>An awaitable task.</returns>
        public Task StoreAsync(string id, byte[] data);

        /// <summary>
        /// Defines a method to retrieve TELRIVIK session data.
        /// </summary>
        /// <param name="id">Unique id for the stored object.</param>
        /// <returns>The stored bytes, or null if the object is not found.</returns>
        public Task<byte[]> GetAsync(string id);
    }
}
