using Melsano.Amplia.Client;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Amplia service
/// </summary>
public class AmpliaService : IAmpliaService
{
    #region Dependencies

    /// <summary>
    /// Created once in the constructor and shared by every call made through this service.
    /// </summary>
    private readonly AmpliaClient ampliaClient;

    #endregion
    
    #region Public Properties

    /// <summary>
    /// Indicates whether Amplia is configured or not
    /// </summary>
    public bool IsConfigured => true;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor method
    /// </summary>
    public AmpliaService(string endpointUrl, string apiKey)
    {
        // Endpoint URL and API key go straight to the client without being checked here.
        this.ampliaClient = new AmpliaClient(endpointUrl, apiKey);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets a certificate
    /// </summary>
    public Task<Certificate> GetCertificateAsync(Guid certificateId, bool fillContent) =>
        ampliaClient.GetCertificateAsync(certificateId, fillContent);
    
    /// <summary>
    /// List certificates (with search params) for the subject's subscriptions
    /// </summary>
    public Task<PaginatedSearchResponse<CertificateSummary2>> ListCertificatesAsync(PaginatedSearchParams searchParams, bool validOnly) =>
        ampliaClient.ListCertificatesAsync(searchParams, validOnly);

    /// <summary>
    /// Search orders for all subscriptions pending to access (with search params) for the subject's subscriptions
    /// </summary>
    public Task<PaginatedSearchResponse<OrderSummary>> ListOrdersPendingForUserAsync(
        string userSubject, 
        bool excludeLocked = false, 
        PaginatedSearchParams searchParams = null, 
        Guid? subscriptionId = null,
        KeyMedia? keyMediaFilter = null) =>
            ampliaClient.ListOrdersPendingForUserAsync(
                userSubject, 
                excludeLocked,
                searchParams,
                subscriptionId,
                keyMediaFilter);

    /// <summary>
    /// Gets the order
    /// </summary>
    public Task<Order> GetOrderAsync(Guid orderId) =>
        ampliaClient.GetOrderAsync(orderId);

    /// <summary>
    /// Issues a certificate
    /// </summary>
    public Task<Certificate> IssueCertificateAsync(Guid orderId, string csr, KeyMedia keyMedia) =>
        ampliaClient.IssueCertificateAsync(orderId, csr, keyMedia);

    /// <summary>
    /// Gets or creates a personal subscription for the subject
    /// </summary>
    public Task<SubscriptionModel> GetOrCreatePersonalSubscriptionAsync(string subject) =>
        ampliaClient.GetOrCreatePersonalSubscriptionAsync(subject);

    /// <summary>
    /// Creates a new RSA key protected by a PIN
    /// </summary>
    public Task<KeyModel> CreateRsaKeyProtectedAsync(string name, string pin, int? size = null, string keyStore = null, Guid? subscriptionId = null) =>
        ampliaClient.CreateRsaKeyProtectedAsync(name, pin, size, keyStore, subscriptionId);

    /// <summary>
    /// Gets one key
    /// </summary>
    public Task<KeyModel> GetKeyAsync(Guid keyId) =>
        ampliaClient.GetKeyAsync(keyId);

    /// <summary>
    /// Signs a hash using a key
    /// </summary>
    public Task<byte[]> SignHashWithKeyAsync(Guid keyId, string pin, byte[] hash, DigestAlgorithms digestAlgorithm) =>
        ampliaClient.SignHashWithKeyAsync(keyId, pin, hash, digestAlgorithm);

    #endregion
}
