/*
 * Implements the HSM service with one shared Dinamo master account for all users, so there is no
 * per-user device login and no PIN. CreateUserAsync only checks that no PIN was given and returns
 * empty credentials. Every other method connects with the configured master user and password and
 * ignores the credentials it is passed. As in the per-user service, each call opens its own
 * DinamoClient and disconnects in finally.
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
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hsm;

/// <summary>
/// An IHsmService implementation which uses a Dinamo Pocket for all users
/// <see href="https://ecd.hom.iti.gov.br/attachments/article/753/Manual%20de%20Integra%C3%A7%C3%A3o%20Dinamo%20C%C3%A3.pdf"/>
/// </summary>
public class MasterDinamoPocketService : IHsmService
{
    private readonly DinamoPocketConfig dinamoConfig;
    private readonly ExceptionBuilder exceptionBuilder;
    private readonly ILogger<DinamoPocketService> logger;

    public MasterDinamoPocketService(IOptions<HsmConfig> hsmOptions, ExceptionBuilder exceptionBuilder, ILogger<DinamoPocketService> logger)
    {
        dinamoConfig = hsmOptions.Value?.DinamoPocket;
        this.exceptionBuilder = exceptionBuilder;
        this.logger = logger;
    }

    /// <summary>
    /// False because keys sit in the master account and CreateUserAsync rejects any PIN.
    /// </summary>
    public bool SupportsPinProtection => false;

    public async Task<AuthenticationParameters> CreateUserAsync(User user, string pin)
    {
        await Task.Yield();
        // Any non-null PIN, even an empty string, fails with MasterHsmUserDoesNotHavePin.
        if (pin != null) throw exceptionBuilder.Api(ErrorCodes.MasterHsmUserDoesNotHavePin);
        // A null UserId and Pin are expected here, since the other methods never use them to log
        // in.
        return new AuthenticationParameters
        {
            UserId = null,
            Pin = null
        };
    }

    public async Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams)
    {
        await Task.Yield();

        var client = new DinamoClient();
        try
        {
            client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);
            // Regenerates a CSR for an existing master key with the fixed subject
            // /CN=Master-Dinamo-Pocket-Key.
            var csrBytes = client.SPBGenerateCSR(keyParams.KeyId, "/CN=Master-Dinamo-Pocket-Key");
            return Csr.Decode(csrBytes);
        }
        catch (Exception ex)
        {
            // Here every exception type, not only DinamoException, goes through
            // DinamoUtil.HandleException.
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
        // All keys share one account, so this generated id is what tells one key apart from
        // another.
        var keyParams = new KeyParameters { KeyId = DinamoUtil.GenerateKeyId() };

        var client = new DinamoClient();
        try
        {
            client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);

            // The key and its CSR are made in one master session, and the caller must store the
            // returned KeyParameters to sign later.
            client.GenerateKey(keyParams.KeyId, DinamoUtil.GetRsaAlgorithm(keySize), false);
            var csrBytes = client.SPBGenerateCSR(keyParams.KeyId, "/CN=Master-Dinamo-Pocket-Key");

            return new KeyPairResult
            {
                Csr = Csr.Decode(csrBytes),
                KeyParameters = keyParams
            };
        }
        catch (Exception ex)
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
            // Signing uses the master login, so keyParams.KeyId alone selects the key.
            client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);
            var signatureBytes = client.SignHash(keyParams.KeyId, hash, DinamoUtil.GetHashAlgorithm(hashAlgorithm));
            return signatureBytes;
        }
        catch (Exception ex)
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
            // This method connects with the master account,
            // and only DinamoException is handled.
            client.Connect(dinamoConfig.Address, dinamoConfig.MasterUser, dinamoConfig.MasterPassword);
            // Lists every certificate association in the master account; the result is not
            // narrowed to the user in authParams.
            var certAssociations = client.ListCertAssociations(true);

            foreach (var certAssociation in certAssociations)
            {
                var certData = client.ReadFile(certAssociation.CertificateName);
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
            // authParams.UserId is null when it comes from this service's CreateUserAsync, so the
            // message then shows no user.
            throw DinamoUtil.HandleException($"Error listing master certificates: {authParams.UserId}", ex, exceptionBuilder, logger);
        }
        finally
        {
            client.Disconnect();
        }
    }
}
