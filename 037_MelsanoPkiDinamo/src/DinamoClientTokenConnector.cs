using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo {
    /// <inheritdoc />
    /// <summary>
    /// Represents an instance that will connect a special client using
    /// a valid token.
    /// </summary>
    internal class DinamoClientTokenConnector: BaseDinamoClientConnector {
        private readonly string address;
        private readonly string userId;
        private readonly string token;


        public DinamoClientTokenConnector(string address, string userId, string token) {
            this.address = address;
            this.userId = userId;
            this.token = token;
        }

        internal override void ConnectClient() {
            // A fresh client is created and authenticated with the bearer token; this runs under
            // the base class lock.
            var client = new DinamoClient();
            client.ConnectToken(address, userId, token);
            Client = client;
        }
    }
}
