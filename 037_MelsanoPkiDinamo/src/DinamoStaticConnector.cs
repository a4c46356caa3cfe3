using System;
using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo {
    /// <inheritdoc />
    /// <summary>
    /// Represents an instance that will store a provided client.
    /// This instance will not attempt to reconnect the client.
    ///
    /// It's suitable for cases where a client is already established and only
    /// the instance has to store it.
    /// </summary>
    internal class DinamoStaticConnector : IDinamoClientConnector {
        private readonly DinamoClient client;
        private bool disposed;

        public DinamoStaticConnector(DinamoClient connectedClient) {
            // The client is stored as given; there is no check that it is connected or not null.
            client = connectedClient;
        }

        public DinamoClient GetClient() {
            if (disposed) {
                throw new ObjectDisposedException("Client already disconnected");
            }

            // The same client is returned on every call; if it has disconnected, the failure
            // surfaces in the HSM call that uses it.
            return client;
        }

        public void Dispose() {
            if (!disposed) {
                try {
                    // The connector owns the supplied client, so disposing it disconnects that
                    // client for every other user too.
                    client?.Disconnect();
                }
                catch {
                    /* Do nothing, this error cannot
                       be handled and probably was not an
                       uncommon error. */
                }

                disposed = true;
            }
        }
    }
}
