using System;
using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo {
    /// <summary>
    /// Represents a connector that connects to HSM.
    /// Actual instance type defines how connection will happen.
    /// </summary>
    internal abstract class BaseDinamoClientConnector : IDinamoClientConnector {
        // ReSharper disable once InconsistentNaming - Mimic Dinamo.Hsm.DinamoClient naming.
        protected DinamoClient Client;
        private readonly object locker = new object();
        private bool disposed;

        internal abstract void ConnectClient();

        public DinamoClient GetClient() {
            if (disposed) {
                // After disposal the connector never reconnects, even though the client field is
                // not cleared.
                throw new ObjectDisposedException("Client already disconnected");
            }

            // Double-checked so concurrent first callers connect only once, and later calls skip
            // the lock.
            if (Client == null) {
                lock (this.locker) {
                    if (Client == null) {
                        // The client field is set only once connected, so if the connect step
                        // throws, it stays unset and the next call tries again.
                        this.ConnectClient();
                    }
                }
            }

            return Client;
        }

        public void Dispose() {
            if (!disposed) {
                try {
                    // Disconnect errors are swallowed so disposal always completes and marks the
                    // connector as disposed.
                    Client?.Disconnect();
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
