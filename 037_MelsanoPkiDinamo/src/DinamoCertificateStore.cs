using System;
using System.Collections.Generic;
using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo
{
    /// <summary>
    /// Represents a PKI Certificate Store for DINAMO HSM.
    /// </summary>
    /// <code source="examples/csharp/src/Melsano.Pki.Dinamo.Examples/DinamoExample.cs" region="DinamoCertificateStore" language="cs" />
    /// <code source="examples/vbnet/src/Melsano.Pki.Dinamo.Examples/DinamoExample.vb" region="DinamoCertificateStore" language="vb" />
    public class DinamoCertificateStore
    {
        private readonly IDinamoClientConnector clientConnector;

        private DinamoCertificateStore(IDinamoClientConnector clientConnector)
        {
            this.clientConnector = clientConnector;
        }

        /// <summary>
        /// Loads a DINAMO Certificate Store, which is represented by a DINAMO client connector.
        /// </summary>
        /// <param name="clientConnector">A DINAMO HSM client connector.</param>
        /// <returns>A DinamoCertificateStore instance.</returns>
        public static DinamoCertificateStore Load(IDinamoClientConnector clientConnector)
        {
            return new DinamoCertificateStore(clientConnector);
        }

        /// <summary>
        /// Gets all PKI Certificates with keys in this store.
        /// </summary>
        /// <returns>A list of PKI Certificates with keys.</returns>
        /// <exception cref="DinamoException">If there was an error while listing certificates.</exception>
        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            // The client is fetched before the try block, so a failure to connect is not logged
            // here and reaches the caller as-is.
            var client = clientConnector.GetClient();
            var certs = new List<PKCertificateWithKey>();

            try
            {
                // Only associations between a stored certificate and a private key are listed, so
                // each entry yields one certificate paired with its key name.
                var certAssociations = client.ListCertAssociations(true);

                foreach (var assoc in certAssociations)
                {
                    // Any single certificate that cannot be read or decoded aborts the whole
                    // listing; no partial list is returned.
                    var cert = PKCertificate.Decode(client.ReadFile(assoc.CertificateName));
                    // The key only holds the connector and the key name, so nothing is read from
                    // the module until a signature is requested.
                    var key = new DinamoPrivateKey(clientConnector, assoc.PrivateKeyName);
                    certs.Add(new PKCertificateWithKey(cert, key));
                }
                
                // Returns an empty list when the module holds no associations.
                return certs;
            }
            catch (DinamoException ex)
            {
                // HSM errors are logged by function name and error code, then rethrown unchanged
                // so the caller still sees the original exception.
                PkiConfig.Logger.Log(
                    LogLevels.Error,
                    $"Error listing user certificates: {ex.Function} (code: {ex.ErrorCode})",
                    nameof(DinamoCertificateStore)
                );
                throw;
            }
            catch (Exception ex)
            {
                PkiConfig.Logger.Log(
                    LogLevels.Error,
                    $"Error listing user certificates: {ex}",
                    nameof(DinamoCertificateStore)
                );
                throw;
            }
        }
    }
}
