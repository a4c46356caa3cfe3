/*
 * Keeps each application user in their own account on a Dinamo HSM. CreateUserAsync connects with
 * the configured master credentials, creates an account with a generated id and the given pin, and
 * returns both. Every other method connects with the returned credentials instead. Each call opens
 * a new client, performs its operations and disconnects in a finally block, so no connection
 * outlives a call. A DinamoException is replaced by the exception DinamoUtil.HandleException
 * returns; other exceptions pass through unchanged.
 */
using Dinamo.Hsm;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes.Hsm;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hsm
{
    public class DinamoPocketService : IHsmService
    {
        /// <summary>
        /// Holds the address and master credentials, read once at construction; only
        /// CreateUserAsync uses the master credentials.
        /// </summary>
        readonly DinamoPocketConfig dinamoConfig;
        readonly ExceptionBuilder exceptionBuilder;
        readonly ILogger<DinamoPocketService> logger;

        public DinamoPocketService(IOptions<HsmConfig> hsmOptions, ExceptionBuilder exceptionBuilder, ILogger<DinamoPocketService> logger)
        {
            this.dinamoConfig = hsmOptions.Value?.DinamoPocket;
            this.exceptionBuilder = exceptionBuilder;
            this.logger = logger;
        }

        /// <summary>
        /// True because each user's account is opened with the pin given to CreateUserAsync.
        /// </summary>
        public bool SupportsPinProtection => true;

        public async Task<AuthenticationParameters> CreateUserAsync(User user, string pin)
        {
            // Hands control back to the caller before the blocking Dinamo calls run, so they
            // execute in the continuation instead of the caller's synchronous part.
            await Task.Yield();

            // Generated before connecting, so the same value is created on the HSM and returned to
            // the caller.
            var userId = DinamoUtil.GenerateUserId();

            var client = new DinamoClient();

            try
            {
                client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);
                // The pin is returned unchanged in the result, since later calls need it to
                // connect as this account.
                client.CreateUser(userId, pin);

                return new AuthenticationParameters()
                {
                    UserId = userId,
                    Pin = pin,
                };
            }
            catch (DinamoException ex)
            {
                // The thrown exception is the one HandleException builds from this message, the
                // HSM error, the exception builder and the logger.
                throw DinamoUtil.HandleException("Error while creating user", ex, exceptionBuilder, logger);
            }
            finally
            {
                // Runs after the result is built and also when Connect itself failed.
                client.Disconnect();
            }
        }

        public async Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams)
        {
            await Task.Yield();

            var client = new DinamoClient();

            try
            {
                client.Connect(dinamoConfig.Address, authParams.UserId, authParams.Pin);

                // The CSR uses a fixed subject for every key, so it does not identify the user.
                var csrDer = client.SPBGenerateCSR(keyParams.KeyId, "/CN=Dinamo-Pocket-Key");
                var csr = Csr.Decode(csrDer);

                return csr;
            }
            catch (DinamoException ex)
            {
                throw DinamoUtil.HandleException("Error while generating CSR for keyId (" + keyParams.KeyId + ")", ex, exceptionBuilder, logger);
            }
            finally
            {
                client.Disconnect();
            }
        }

        public async Task<KeyPairResult> GenerateRsaKeyPairAsync(AuthenticationParameters authParams, int keySize)
        {
            await Task.Yield();

            // Generated before connecting, so the error message below can name the key even if
            // Connect fails.
            var keyParams = new KeyParameters()
            {
                KeyId = DinamoUtil.GenerateKeyId()
            };

            var client = new DinamoClient();

            try
            {
                client.Connect(dinamoConfig.Address, authParams.UserId, authParams.Pin);

                // The key is created under the generated id, then a CSR is made for it at once, so
                // the result carries both the CSR and the id needed to sign later.
                client.GenerateKey(keyParams.KeyId, DinamoUtil.GetRsaAlgorithm(keySize), false);

                var csrDer = client.SPBGenerateCSR(keyParams.KeyId, "/CN=Dinamo-Pocket-Key");
                var csr = Csr.Decode(csrDer);

                return new KeyPairResult()
                {
                    Csr = csr,
                    KeyParameters = keyParams
                };
            }
            catch (DinamoException ex)
            {
                throw DinamoUtil.HandleException("Error while generating RSA key pair with Id (" + keyParams.KeyId + ")", ex, exceptionBuilder, logger);
            }
            finally
            {
                client.Disconnect();
            }
        }

        public async Task<byte[]> SignHashAsync(AuthenticationParameters authParams, KeyParameters keyParams, byte[] hash, DigestAlgorithm hashAlgorithm)
        {
            await Task.Yield();

            var client = new DinamoClient();

            try
            {
                client.Connect(dinamoConfig.Address, authParams.UserId, authParams.Pin);

                // The hash must already be computed; DinamoUtil maps the digest algorithm, and the
                // raw signature bytes are returned as the HSM produces them.
                var signature = client.SignHash(keyParams.KeyId, hash, DinamoUtil.GetHashAlgorithm(hashAlgorithm));

                return signature;
            }
            catch (DinamoException ex)
            {
                throw DinamoUtil.HandleException("Error while signing hash with keyId (" + keyParams.KeyId + ")", ex, exceptionBuilder, logger);
            }
            finally
            {
                client.Disconnect();
            }
        }

        public async Task<List<PKCertificateWithKeyParameters>> GetCertificatesAsync(AuthenticationParameters authParams)
        {
            await Task.Yield();

            var certificates = new List<PKCertificateWithKeyParameters>();

            var client = new DinamoClient();

            try
            {
                client.Connect(dinamoConfig.Address, authParams.UserId, authParams.Pin);

                // Each association yields one entry: the certificate file is read by name and
                // decoded, and the private key name becomes the KeyId for SignHashAsync. When
                // there are no associations, an empty list is returned.
                var certAssociations = client.ListCertAssociations(true);
                foreach (var certAssociation in certAssociations)
                {
                    var certBytes = client.ReadFile(certAssociation.CertificateName);

                    var certificate = PKCertificate.Decode(certBytes);

                    certificates.Add(new PKCertificateWithKeyParameters()
                    {
                        Certificate = certificate,
                        KeyParameters = new KeyParameters() { KeyId = certAssociation.PrivateKeyName }
                    });
                }

                return certificates;
            }
            catch (DinamoException ex)
            {
                // The message carries the account id, which identifies whose listing failed.
                throw DinamoUtil.HandleException("Error listing user certificates: " + authParams.UserId, ex, exceptionBuilder, logger);
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
