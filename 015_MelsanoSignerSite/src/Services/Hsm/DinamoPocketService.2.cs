/*
 * Implements the HSM service against a Dinamo device, with one device user per site user.
 * CreateUserAsync signs in with the configured master account to create a user under a generated
 * id and the given PIN. Every later call signs in as that user with its PIN. Each method opens a
 * new DinamoClient, runs its synchronous calls and disconnects in finally, whether or not the call
 * failed. Only DinamoException is turned into an API error through DinamoUtil.HandleException;
 * other exceptions propagate unchanged.
 */
using Dinamo.Hsm;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes.Hsm;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hsm;

/// <summary>
/// An IHsmService implementation which uses a Dinamo Pocket.
/// <see href="https://ecd.hom.iti.gov.br/attachments/article/753/Manual%20de%20Integra%C3%A7%C3%A3o%20Dinamo%20C%C3%A3.pdf"/>
/// </summary>
public class DinamoPocketService : IHsmService
{
    /// <summary>
    /// Read once from HsmConfig at construction; holds the device address and the master
    /// credentials.
    /// </summary>
    private readonly DinamoPocketConfig dinamoConfig;
    private readonly ExceptionBuilder exceptionBuilder;
    private readonly ILogger<DinamoPocketService> logger;

    public DinamoPocketService(IOptions<HsmConfig> hsmOptions, ExceptionBuilder exceptionBuilder, ILogger<DinamoPocketService> logger)
    {
        dinamoConfig = hsmOptions.Value?.DinamoPocket;
        this.exceptionBuilder = exceptionBuilder;
        this.logger = logger;
    }

    public bool SupportsPinProtection => true;

    public async Task<AuthenticationParameters> CreateUserAsync(User user, string pin)
    {
        // Yielding lets the method hand back its Task before the blocking client calls below run.
        await Task.Yield();

        // The id is generated here, not by the caller, and must be kept from the returned
        // AuthenticationParameters, since every later call signs in with it.
        var userId = DinamoUtil.GenerateUserId();

        var dinamo = new DinamoClient();
        try
        {
            dinamo.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);

            dinamo.CreateUser(userId, pin);

            return new AuthenticationParameters
            {
                UserId = userId,
                Pin = pin
            };
        }
        catch (DinamoException ex)
        {
            throw DinamoUtil.HandleException("Error while creating user", ex, exceptionBuilder, logger);
        }
        finally
        {
            // Runs on success and on failure, so no connection is left open.
            dinamo.Disconnect();
        }
    }

    public async Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams)
    {
        await Task.Yield();

        var client = new DinamoClient();
        try
        {
            client.Connect(dinamoConfig.Address, authParams.UserId, authParams.Pin);
            // Builds a new CSR for the stored key under the fixed subject /CN=Dinamo-Pocket-Key.
            var csrBytes = client.SPBGenerateCSR(keyParams.KeyId, "/CN=Dinamo-Pocket-Key");
            return Csr.Decode(csrBytes);
        }
        catch (DinamoException ex)
        {
            throw DinamoUtil.HandleException($"Error while generating CSR for keyId ({keyParams.KeyId})", ex, exceptionBuilder, logger);
        }
        finally
        {
            client.Disconnect();
        }
    }

    public async Task<KeyPairResult> GenerateRsaKeyPairAsync(AuthenticationParameters authParams, int keySize)
    {
        await Task.Yield();
        // The key id is chosen before connecting so it can appear in the error message if
        // generation fails.
        var keyParams = new KeyParameters { KeyId = DinamoUtil.GenerateKeyId() };

        var client = new DinamoClient();
        try
        {
            client.Connect(dinamoConfig.Address, authParams.UserId, authParams.Pin);

            // The key size picks the RSA algorithm through DinamoUtil.GetRsaAlgorithm, and the CSR
            // is then made from the new key in the same session.
            client.GenerateKey(keyParams.KeyId, DinamoUtil.GetRsaAlgorithm(keySize), false);
            var csrBytes = client.SPBGenerateCSR(keyParams.KeyId, "/CN=Dinamo-Pocket-Key");

            return new KeyPairResult
            {
                Csr = Csr.Decode(csrBytes),
                KeyParameters = keyParams
            };
        }
        catch (DinamoException ex)
        {
            throw DinamoUtil.HandleException($"Error while generating RSA key pair with Id ({keyParams.KeyId})", ex, exceptionBuilder, logger);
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
            // The hash is signed as given; hashAlgorithm only tells the device which digest it is.
            var signatureBytes = client.SignHash(keyParams.KeyId, hash, DinamoUtil.GetHashAlgorithm(hashAlgorithm));
            return signatureBytes;
        }
        catch (DinamoException ex)
        {
            throw DinamoUtil.HandleException($"Error while signing hash with keyId ({keyParams.KeyId})", ex, exceptionBuilder, logger);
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
            // Each association links a certificate file to a private key, and the key's name
            // becomes KeyId so the result can go straight to SignHashAsync.
            var certAssociations = client.ListCertAssociations(true);

            foreach (var certAssociation in certAssociations)
            {
                var certData = client.ReadFile(certAssociation.CertificateName);
                // A decode failure is not a DinamoException, so it escapes the catch below
                // unchanged.
                var certificate = PKCertificate.Decode(certData);
                certificates.Add(new PKCertificateWithKeyParameters
                {
                    Certificate = certificate,
                    KeyParameters = new KeyParameters { KeyId = certAssociation.PrivateKeyName }
                });
            }

            return certificates;
        }
        catch (DinamoException ex)
        {
            throw DinamoUtil.HandleException($"Error listing user certificates: {authParams.UserId}", ex, exceptionBuilder, logger);
        }
        finally
        {
            client.Disconnect();
        }
    }
}
