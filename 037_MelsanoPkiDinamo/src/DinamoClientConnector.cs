using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo {
    /// <inheritdoc />
    /// <summary>
    /// Represents an instance that will connect a special client using
    /// a username and password.
    /// </summary>
    internal class DinamoClientConnector: BaseDinamoClientConnector {
        private readonly string address;
        private readonly string userId;
        private readonly string password;

        public DinamoClientConnector(string address, string userId, string password) {
            this.address = address;
            this.userId = userId;
            this.password = password;
        }
        internal override void ConnectClient() {
            // A fresh client is created for each connection attempt; this runs under the base
            // class lock.
            var client = new DinamoClient();
            client.Connect(address, userId, password);
            Client = client;
        }
    }
}
