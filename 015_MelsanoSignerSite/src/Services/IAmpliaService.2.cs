/*
 * Contract for a service that lists and reads certificates, finds orders pending for a user
 * subject and issues certificates for them from a CSR, manages PIN-protected RSA keys within a
 * personal subscription, and signs hashes with a stored key.
 */
using System;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Client;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Services
{
    public interface IAmpliaService
    {
        bool IsConfigured { get; }
        Task<PaginatedSearchResponse<CertificateSummary2>> ListCertificatesAsync(PaginatedSearchParams searchParams, bool validOnly);
        Task<Certificate> GetCertificateAsync(Guid certificateId, bool fillContent);

        Task<PaginatedSearchResponse<OrderSummary>> ListOrdersPendingForUserAsync(string userSubject, bool excludeLocked = false, PaginatedSearchParams searchParams = null, Guid? subscriptionId = null, KeyMedia? keyMediaFilter = null);
        Task<Order> GetOrderAsync(Guid orderId);
        /// <summary>
        /// The CSR is an input here, so it has to be produced before the certificate can be issued
        /// for the order.
        /// </summary>
        Task<Certificate> IssueCertificateAsync(Guid orderId, string csr, KeyMedia keyMedia);

        Task<SubscriptionModel> GetOrCreatePersonalSubscriptionAsync(string subject);
        Task<KeyModel> CreateRsaKeyProtectedAsync(string name, string pin, int? size = null, string keyStore = null, Guid? subscriptionId = null);
        Task<KeyModel> GetKeyAsync(Guid keyId);

        /// <summary>
        /// Signing takes the key's PIN on each call, the same kind of PIN passed to
        /// CreateRsaKeyProtectedAsync.
        /// </summary>
        Task<byte[]> SignHashWithKeyAsync(Guid keyId, string pin, byte[] hash, DigestAlgorithms digestAlgorithm);
    }
}
