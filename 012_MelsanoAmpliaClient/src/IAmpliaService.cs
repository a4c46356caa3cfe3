/*
 * Declares the whole Amplia surface the client offers, grouped by area: subscriptions, CAs,
 * orders, keys, certificates and the secret-based issue procedure, plus a health check. Orders are
 * the anchor: the order id is what the issue, secret, QR code, link, email and SMS calls take.
 * Certificates are issued against an order from a CSR, from a key Amplia already holds, as a
 * PKCS#12 file protected by a password, or through an agreement signature. The builder interface
 * exposes only the service collection, so the registration can be extended.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Spa.Api;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// The Amplia API as the client exposes it: CAs, orders, keys, certificates and the issue
    /// procedure. Get one from AmpliaServicesFactory or through dependency injection (AddAmplia).
    /// </summary>
    public interface IAmpliaService
    {
        Task<SubscriptionModel> GetOrCreatePersonalSubscriptionAsync(string subject);

        Task<CAModel> GetCAAsync(Guid id);
        /// <summary>
        /// The first GetCAAsync overload takes no content flag or token; the second lets the caller
        /// ask for the CA's content and cancel the call.
        /// </summary>
        Task<CAModel> GetCAAsync(Guid id, bool fillContent, CancellationToken cancellationToken = default);
        Task<byte[]> GetCACertificateChainFileAsync(CAModel ca, CancellationToken cancellationToken = default);

        /// <summary>
        /// Both listings take optional paging parameters and an optional subscription id. The
        /// pending list also filters by user subject, locked state and key media.
        /// </summary>
        Task<PaginatedSearchResponse<OrderSummary>> ListOrdersAsync(PaginatedSearchParams searchParams = null, Guid? subscriptionId = null);
        Task<PaginatedSearchResponse<OrderSummary>> ListOrdersPendingForUserAsync(string userSubject, bool excludeLocked = false,
            PaginatedSearchParams searchParams = null, Guid? subscriptionId = null, KeyMedia? keyMediaFilter = null);
        /// <summary>
        /// Orders have a typed form, where TParameters is a CertificateParameters subtype, and an
        /// untyped form. The typed create, update and get calls return Order&lt;TParameters&gt;
        /// with that same parameter type.
        /// </summary>
        Task<Order<TParameters>> CreateOrderAsync<TParameters>(CreateOrderRequest2<TParameters> request)
            where TParameters : CertificateParameters;
        Task<Order> CreateOrderAsync(CreateOrderRequest2 request);
        Task<Order<TParameters>> UpdateOrderAsync<TParameters>(Guid orderId, UpdateOrderRequest<TParameters> request)
            where TParameters : CertificateParameters;
        /// <summary>
        /// Takes the same arguments as UpdateOrderAsync but returns no order.
        /// </summary>
        Task SimulateUpdateOrderAsync<TParameters>(Guid orderId, UpdateOrderRequest<TParameters> request)
            where TParameters : CertificateParameters;
        Task<Order> GetOrderAsync(Guid orderId);
        Task<Order<TParameters>> GetOrderAsync<TParameters>(Guid orderId)
            where TParameters : CertificateParameters;
        Task<string> GetOrderSecretAsync(Guid orderId);
        Task<string> GetOrderIssueQRCodeDataAsync(Guid orderId);
        Task<byte[]> GetOrderIssueQRCodeImageAsync(Guid orderId);
        Task<string> GetOrderIssueLinkAsync(Guid orderId, string returnUrl);
        Task SendIssueEmailAsync(Guid orderId);
        Task SendIssueSmsAsync(Guid orderId);
        /// <summary>
        /// This overload adds an attempt number, as does the last
        /// StartIssueProcedureConfirmationAsync overload.
        /// </summary>
        Task SendIssueSmsAsync(Guid orderId, int smsAttemptNumber);
        Task<Order> UnlockOrderAsync(Guid orderId);
        Task DeleteOrderAsync(Guid orderId);

        Task<KeyModel> CreateRsaKeyAsync(string name, int? size = null, string keyStore = null, Guid? subscriptionId = null);
        /// <summary>
        /// Each key type has a plain and a PIN-protected creation call; the signing and decryption
        /// calls below each take a PIN as well.
        /// </summary>
        Task<KeyModel> CreateRsaKeyProtectedAsync(string name, string pin, int? size = null, string keyStore = null, Guid? subscriptionId = null);
        Task<KeyModel> CreateECKeyAsync(string name, string curveOid, string keyStore = null, Guid? subscriptionId = null);
        Task<KeyModel> CreateECKeyProtectedAsync(string name, string curveOid, string pin, string keyStore = null, Guid? subscriptionId = null);
        Task<KeyModel> GetKeyAsync(Guid keyId);
        Task<string> IssueCustomCsrAsync(Guid keyId, DigestAlgorithms digestAlgorithm, NameSpec subjectName = null);
        Task<byte[]> SignHashWithKeyAsync(Guid keyId, string pin, byte[] hash, DigestAlgorithms digestAlgorithm);
        Task<byte[]> DecryptWithKeyAsync(Guid keyId, string pin, byte[] ciphertext, EncryptionAlgorithms algorithm);
        Task<List<byte[]>> DecryptBatchWithKeyAsync(Guid keyId, string pin, IEnumerable<CipherAlgorithmAndValueModel> items);

        Task<Certificate> IssueCertificateAsync(Guid orderId, string csr);
        Task<Certificate> IssueCertificateAsync(Guid orderId, string csr, KeyMedia keyMedia);
        Task<Certificate> IssueCertificateAsync(Guid orderId, Guid keyId);
        Task<IssuePkcs12CertificateResult> IssuePkcs12CertificateAsync(Guid orderId, string password, int? keySize = null);
        /// <summary>
        /// The agreement route is two calls. The start returns a session string along with the
        /// document to sign, and the completion takes that string back with the signature bytes to
        /// produce the certificate.
        /// </summary>
        Task<(string session, ToSignDocumentModel model)> StartAgreementSignatureAsync(Guid orderId, string csr, KeyMedia? keyMedia = null);
        Task<Certificate> CompleteAgreementSignatureAsync(string session, byte[] signature);
        Task<PaginatedSearchResponse<CertificateSummary2>> ListCertificatesAsync(PaginatedSearchParams searchParams = null, bool validOnly = false, Guid? subscriptionId = null);
        Task<Certificate> GetCertificateAsync(Guid certificateId, bool fillContent = false);
        Task<Certificate<TParameters>> GetCertificateAsync<TParameters>(Guid certId, bool fillContent = false)
            where TParameters : CertificateParameters;
        Task RevokeCertificateAsync(Guid certificateId);
        Task<string> GetCertificateSignedAgreementLinkAsync(Guid certificateId);
        Task<string> GetCertificateSignedAgreementLinkAsync(Guid certificateId, bool absoluteUrl);
        Task ApproveCertificateAsync(Guid certificateId);

        /// <summary>
        /// The issue procedure runs on one IssueSession from StartIssueProcedureAsync. The caller
        /// starts the confirmation, completes it with the code (the bool reports the outcome), then
        /// finishes either with a CSR or through the agreement signature pair.
        /// </summary>
        Task<IssueSession> StartIssueProcedureAsync(string secret);
        Task StartIssueProcedureConfirmationAsync(IssueSession session);
        Task StartIssueProcedureConfirmationAsync(IssueSession session, string appHashString);
        Task StartIssueProcedureConfirmationAsync(IssueSession session, string appHashString, int smsAttemptNumber);
        Task<bool> CompleteIssueProcedureConfirmationAsync(IssueSession session, string code);
        Task<Certificate> CompleteIssueProcedureAsync(IssueSession session, string csr);
        Task<Certificate> CompleteIssueProcedureAsync(IssueSession session, string csr, KeyMedia keyMedia);
        Task<ToSignDocumentModel> StartIssueProcedureAgreementSignatureAsync(IssueSession session, string csr, KeyMedia? keyMedia);
        Task<Certificate> CompleteIssueProcedureAgreementSignatureAsync(IssueSession session, byte[] signature);

        Task EnsureHealthyAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Returned by AddAmplia so the registration can be configured further (see Configure).
    /// </summary>
    public interface IAmpliaIntegrationBuilder
    {
        /// <summary>
        /// Exposes the collection AddAmplia registered into, so further registrations can be
        /// chained onto it.
        /// </summary>
        Microsoft.Extensions.DependencyInjection.IServiceCollection Services { get; }
    }
}
