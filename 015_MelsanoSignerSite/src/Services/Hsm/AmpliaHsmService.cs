/*
 * Implements the HSM service on a remote key service reached through IAmpliaService, mapping each
 * user to a personal subscription keyed by their subject. Keys are created PIN-protected inside
 * that subscription and identified by the service's key Guid. That Guid is stored as text in
 * KeyParameters.KeyId and parsed back before signing or CSR retrieval. Client errors for a wrong
 * PIN or a missing key are translated into API error codes, and others pass through unchanged.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Client;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Spa.Api.Subscriptions;


namespace Melsano.Signer.Site.Services.Hsm;

public class AmpliaHsmService : IHsmService
{
    private readonly IOptions<AmpliaConfig> configAccessor;
    private readonly IAmpliaService ampliaService;
    private readonly ExceptionBuilder exception;
    /// <summary>
    /// Per-instance cache from subject to subscription id, so repeated calls for one user reach the
    /// remote service once; entries are never removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, Guid> personalSubscriptions = new ConcurrentDictionary<string, Guid>();

    public AmpliaHsmService(IOptions<AmpliaConfig> config, IAmpliaService ampliaService, ExceptionBuilder exception)
    {
        this.configAccessor = config;
        this.ampliaService = ampliaService;
        this.exception = exception;
    }

    public bool SupportsPinProtection => true;

    /// <summary>
    /// Ensures the subscription exists; the returned UserId is the subject itself and the PIN is
    /// only echoed back, not stored here.
    /// </summary>
    public async Task<AuthenticationParameters> CreateUserAsync(User user, string pin)
    {
        // according to amplia's best practices, every user should have its own personal subscription.
        await getOrCreatePersonalSubscriptionAsync(user.Subject);

        return new AuthenticationParameters
        {
            UserId = user.Subject,
            Pin = pin
        };
    }

    public async Task<KeyPairResult> GenerateRsaKeyPairAsync(AuthenticationParameters authParams, int keySize)
    {
        var subscriptionId = await getOrCreatePersonalSubscriptionAsync(authParams.UserId);
        // A fresh Guid serves as each new key's label.
        var label = Guid.NewGuid().ToString();
        try
        {
            var key = await this.ampliaService
                .CreateRsaKeyProtectedAsync(label, authParams.Pin, keySize, configAccessor.Value.KeyStore, subscriptionId);
            
            // KeyId holds the service's key Guid as text, and getKeyId parses it back in
            // GenerateCsrAsync and SignHashAsync.
            return new KeyPairResult
            {
                Csr = Csr.Decode(key.Csr),
                KeyParameters = new Hsm.KeyParameters() { KeyId = key.Id.ToString() }
            };
        }
        catch (Exception ex)
        {
            throw handleException(ex);
        }
    }

    /// <summary>
    /// Reads the CSR stored with the existing key; authParams is not used, and failures here do not
    /// pass through handleException.
    /// </summary>
    public async Task<Csr> GenerateCsrAsync(AuthenticationParameters authParams, KeyParameters keyParams)
    {
        var keyId = getKeyId(keyParams);
        var key = await this.ampliaService.GetKeyAsync(keyId);

        return Csr.Decode(key.Csr);
    }

    public async Task<byte[]> SignHashAsync(AuthenticationParameters authParams, KeyParameters keyParams, byte[] hash, DigestAlgorithm hashAlgorithm)
    {
        try
        {
            var result = await ampliaService.SignHashWithKeyAsync(
                getKeyId(keyParams),
                authParams.Pin,
                hash,
                getDigestAlgorithm(hashAlgorithm)
            );
            
            return result;
        }
        catch (Exception ex)
        {
            throw handleException(ex);
        }
    }

    public Task<List<PKCertificateWithKeyParameters>> GetCertificatesAsync(AuthenticationParameters authParams)
    {
        // Always completes with an empty list; no certificates are read from this backend.
        return Task.FromResult(new List<PKCertificateWithKeyParameters>());
    }

    /// <summary>
    /// On a cache miss the remote get-or-create runs; if two calls miss at once both reach it, and
    /// TryAdd keeps the first id stored.
    /// </summary>
    private async Task<Guid> getOrCreatePersonalSubscriptionAsync(string subject)
    {
        if (personalSubscriptions.TryGetValue(subject, out var id))
        {
            return id;
        }

        var subscription = await ampliaService.GetOrCreatePersonalSubscriptionAsync(subject);
        personalSubscriptions.TryAdd(subject, subscription.Id);
        return subscription.Id;
    }

    //Obtengo el guid de la clave
    private Guid getKeyId(KeyParameters keyParameters)
    {
        // A KeyId that is not a Guid is rejected before any remote call.
        if (!Guid.TryParse(keyParameters.KeyId, out var guid))
        {
            throw new ArgumentException(nameof(keyParameters), $"Bad KeyId: {keyParameters.KeyId}");
        }
        return guid;
    }
    private DigestAlgorithms getDigestAlgorithm(DigestAlgorithm digestAlg)
    {
        // Maps the four supported digests one to one; any other DigestAlgorithm throws
        // NotSupportedException.
        if (digestAlg == DigestAlgorithm.SHA1) return DigestAlgorithms.SHA1;
        if (digestAlg == DigestAlgorithm.SHA256) return DigestAlgorithms.SHA256;
        if (digestAlg == DigestAlgorithm.SHA384) return DigestAlgorithms.SHA384;
        if (digestAlg == DigestAlgorithm.SHA512) return DigestAlgorithms.SHA512;
        throw new NotSupportedException($"Unsupported DigestAlgorithm: { digestAlg.Name }");
    }

    /// <summary>
    /// Returns the exception to throw: a wrong PIN becomes IncorrectPin and a KeyNotFound service
    /// error becomes CertificateNotFound, while anything else is returned as is.
    /// </summary>
    private Exception handleException(Exception ex)
    {
        if (ex is Melsano.Amplia.Client.IncorrectPinException)
        {
            return exception.Api(ex, Melsano.Signer.Api.ErrorCodes.IncorrectPin);
        }

        if (ex is AmpliaException amplia && amplia.Code == Melsano.Amplia.Api.ErrorCodes.KeyNotFound)
        {
            return exception.Api(ex, Melsano.Signer.Api.ErrorCodes.CertificateNotFound);
        }

        return ex;
    }


}
