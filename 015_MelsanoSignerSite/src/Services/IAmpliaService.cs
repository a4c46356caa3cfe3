/*
 * Facade over the Amplia client for certificates, orders, personal subscriptions and keys, with
 * IsConfigured available to check before use. Listing pending orders takes a subject string, and
 * its filters are optional: they default to null, with excludeLocked set to false.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Client;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Services;

public interface IAmpliaService
{
    bool IsConfigured { get; }
    
    // Certificates
    Task<PaginatedSearchResponse<CertificateSummary2>> ListCertificatesAsync(PaginatedSearchParams searchParams, bool validOnly);
    Task<Certificate> GetCertificateAsync(Guid certificateId, bool fillContent);
    
    // Orders
    Task<PaginatedSearchResponse<OrderSummary>> ListOrdersPendingForUserAsync(string userSubject, bool excludeLocked = false, PaginatedSearchParams? searchParams = null, Guid? subscriptionId = null, KeyMedia? keyMediaFilter = null);
    Task<Order> GetOrderAsync(Guid orderId);
    /// <summary>
    /// Issues a certificate for an order from a CSR passed as a string, together with the key
    /// media.
    /// </summary>
    Task<Certificate> IssueCertificateAsync(Guid orderId, string csr, KeyMedia keyMedia);
    
    /// <summary>
    /// Gets or creates a personal subscription for the given subject.
    /// </summary>
    /// <param name="subject">The user's subject identifier</param>
    /// <returns>The personal subscription for the user</returns>
    Task<SubscriptionModel> GetOrCreatePersonalSubscriptionAsync(string subject);
    
    // Keys
    Task<KeyModel> CreateRsaKeyProtectedAsync(string name, string pin, int? size = null, string? keyStore = null, Guid? subscriptionId = null);
    /// <summary>
    /// Key size, key store and subscription are optional when a protected RSA key is created.
    /// </summary>
    Task<KeyModel> GetKeyAsync(Guid keyId);
    /// <summary>
    /// Takes the Amplia DigestAlgorithms enum, not the Melsano.Pki.DigestAlgorithm used by
    /// IHsmService.SignHashAsync.
    /// </summary>
    Task<byte[]> SignHashWithKeyAsync(Guid keyId, string pin, byte[] hash, DigestAlgorithms digestAlgorithm);
}
