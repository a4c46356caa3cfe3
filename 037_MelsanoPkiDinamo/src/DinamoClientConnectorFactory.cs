using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo {
    /// <summary>
    /// Represents a fabric of <see cref="IDinamoClientConnector"/>.
    /// </summary>
    public static class DinamoClientConnectorFactory {
        /// <summary>
        /// Creates an instance of <see cref="IDinamoClientConnector"/> that will connect a <see cref="DinamoClient"/>
        /// using username and password.
        /// The client will be connected and disconnected only when necessary.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="userId">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>An instance of <see cref="IDinamoClientConnector"/>.</returns>
        public static IDinamoClientConnector Create(string address, string userId, string password) {
            // The connection is made lazily on the first request for the client, not here, so
            // wrong credentials only fail later.
            return new DinamoClientConnector(address, userId, password);
        }

        /// <summary>
        /// Creates an instance of <see cref="IDinamoClientConnector"/> that will connect a <see cref="DinamoClient"/>
        /// using a valid token.
        /// The client will be connected and disconnected only when necessary.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="userId">The username/userId.</param>
        /// <param name="token">The user valid bearer token.</param>
        /// <returns>An instance of <see cref="IDinamoClientConnector"/>.</returns>
        public static IDinamoClientConnector CreateWithToken(string address, string userId, string token) {
            // As with the password connector, the token is only used when the client is first
            // requested, so an expired token fails at that point.
            return new DinamoClientTokenConnector(address, userId, token);
        }

        /// <summary>
        /// Create an instance of <see cref="IDinamoClientConnector"/> that will store a connected client provided
        /// as a parameter.
        /// This connector can not reconnect the client if it gets disconnected.
        /// </summary>
        /// <param name="connectedClient">The actual client that will be stored.</param>
        /// <returns>An instance of <see cref="IDinamoClientConnector"/>.</returns>
        public static IDinamoClientConnector Create(DinamoClient connectedClient) {
            // The given client must already be connected; disposing the returned connector
            // disconnects it.
            return new DinamoStaticConnector(connectedClient);
        }
    }
}
