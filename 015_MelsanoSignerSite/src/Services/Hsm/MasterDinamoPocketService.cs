/*
 * Runs every HSM operation under the configured master account of a Dinamo HSM, with no per-user
 * accounts. CreateUserAsync only checks that no pin was given and returns empty credentials. The
 * other methods ignore the credentials they receive, so keys are told apart by KeyId alone. Each
 * call opens a new client, connects with the master user and password, does its work and
 * disconnects in a finally block. In the signing and key methods, any exception, not only a
 * DinamoException, is replaced by the one DinamoUtil.HandleException returns.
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
    public class MasterDinamoPocketService : IHsmService
    {
        readonly DinamoPocketConfig dinamoConfig;
        readonly ExceptionBuilder exceptionBuilder;
        readonly ILogger<DinamoPocketService> logger;

        public MasterDinamoPocketService(IOptions<HsmConfig> hsmOptions, ExceptionBuilder exceptionBuilder, ILogger<DinamoPocketService> logger)
        {
            this.dinamoConfig = hsmOptions.Value?.DinamoPocket;
            this.exceptionBuilder = exceptionBuilder;
            this.logger = logger;
        }

        /// <summary>
        /// False because every operation uses the master password, so a user pin has nothing to
        /// protect.
        /// </summary>
        public bool SupportsPinProtection => false;

        public async Task<AuthenticationParameters> CreateUserAsync(User user, string pin)
        {
            await Task.Yield();

            // A null pin is the only accepted input; any other value, even an empty string, is
            // rejected with PinProtectionNotSupported.
            if (pin != null)
            {
                throw exceptionBuilder.Api(ErrorCodes.PinProtectionNotSupported);
            }

            // Both values are null because nothing is created on the HSM; the other methods never
            // read them to connect.
            return new AuthenticationParameters()
            {
                UserId = null,
                Pin = null,
            };
        }

        public async Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams)
        {
            await Task.Yield();

            var client = new DinamoClient();

            try
            {
                // Connects as the master account whatever authParams holds.
                client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);

                // The CSR uses a fixed subject shared by every key, so it does not identify the
                // user.
                var csrDer = client.SPBGenerateCSR(keyParams.KeyId, "/CN=Master-Dinamo-Pocket-Key");
                var csr = Csr.Decode(csrDer);

                return csr;
            }
            catch (Exception ex)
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

			// Generated before connecting, so the error message can name the key even if Connect
			// fails.
			var keyParams = new KeyParameters()
			{
				KeyId = DinamoUtil.GenerateKeyId()
			};

            var client = new DinamoClient();

            try
            {
                client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);

                // The key lives in the master account, so its generated id is the only handle a
                // caller keeps to sign with it later.
                client.GenerateKey(keyParams.KeyId, DinamoUtil.GetRsaAlgorithm(keySize), false);

                var csrDer = client.SPBGenerateCSR(
                                keyParams.KeyId,
                                "/CN=Master-Dinamo-Pocket-Key");
                var csr = Csr.Decode(csrDer);

                return new KeyPairResult
                {
                    Csr = csr,
                    KeyParameters = keyParams
                };
            }
            catch (Exception ex)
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
                client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);

                // Signs a precomputed hash with the key named by KeyId; authParams plays no part.
                var signature = client.SignHash(keyParams.KeyId, hash, DinamoUtil.GetHashAlgorithm(hashAlgorithm));

                return signature;
            }
            catch (Exception ex)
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
                client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);

                // Lists every certificate association the master account can see, not one user's;
                // each association becomes an entry whose KeyId is the private key name.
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
                // Only a DinamoException is converted here. The message appends authParams.UserId,
                // which is null when the credentials came from CreateUserAsync.
                throw DinamoUtil.HandleException("Error listing master certificates: " + authParams.UserId, ex, exceptionBuilder, logger);
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
