/*
 * Exposes the full IAmpliaService surface as a concrete class that forwards every call, unchanged,
 * to an AmpliaService it creates itself. Each constructor funnels into the AmpliaOptions one. Uri
 * forms become absolute URL strings, and URL strings become an options object holding only
 * Endpoint and ApiKey. That object is handed to AmpliaService through a lambda, together with the
 * optional HttpClient. No member adds logic, caching or state of its own, so results, exceptions
 * and cancellation behaviour all come from the inner service, and the Obsolete attribute makes the
 * compiler warn at each use.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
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
using Melsano.RestClient;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Melsano.Amplia.Client
{
    [Obsolete("Get an IAmpliaService implementation through dependency injection or from `AmpliaServicesFactory`")]
    public class AmpliaClient : IAmpliaService
    {
        /// <summary>
        /// Single target of all forwarding, assigned only in the options constructor, which every
        /// other constructor reaches through chaining.
        /// </summary>
        private readonly IAmpliaService service;

        /// <summary>
        /// Both Uri overloads pass AbsoluteUri, so a relative Uri throws InvalidOperationException
        /// and a null Uri throws NullReferenceException before any options exist. A null HttpClient
        /// is passed on as null, leaving the choice of client to AmpliaService.
        /// </summary>
        public AmpliaClient(Uri endpointUri, string apiKey)
            :this(endpointUri.AbsoluteUri, apiKey, null)
        {}

        public AmpliaClient(Uri endpointUri, string apiKey, HttpClient httpClient)
            : this(endpointUri.AbsoluteUri, apiKey, httpClient)
        { }

        public AmpliaClient(string endpointUrl, string apiKey)
            :this(endpointUrl, apiKey, null)
        {}

        /// <summary>
        /// Builds options with only Endpoint and ApiKey, so Timeout, Culture and
        /// DefaultSubscriptionId stay null and Disabled stays false. By IsConfigured such an object
        /// counts as configured when either string is non-empty, for example an empty key with a
        /// non-empty endpoint.
        /// </summary>
        public AmpliaClient(string endpointUrl, string apiKey, HttpClient httpClient)
            : this(new AmpliaOptions { Endpoint = endpointUrl, ApiKey = apiKey }, httpClient)
        {
        }

        public AmpliaClient(AmpliaOptions options, HttpClient httpClient = null)
        {
            // The options object is not copied: the lambda captures it and returns that same
            // instance each time it runs, so changes made to the object after construction are
            // seen by any later invocation.
            service = new AmpliaService(httpClient, ()=>options);
        }

        public Task<SubscriptionModel> GetOrCreatePersonalSubscriptionAsync(string subject)
        {
            return service.GetOrCreatePersonalSubscriptionAsync(subject);
        }

        /// <summary>
        /// Calls the inner service's own single-argument overload rather than supplying a
        /// fillContent value, so what content is filled in is decided by that service.
        /// </summary>
        public Task<CAModel> GetCAAsync(Guid id)
        {
            return service.GetCAAsync(id);
        }

        public Task<CAModel> GetCAAsync(Guid id, bool fillContent, CancellationToken cancellationToken = default)
        {
            return service.GetCAAsync(id, fillContent, cancellationToken);
        }

        public Task<byte[]> GetCACertificateChainFileAsync(CAModel ca,  CancellationToken cancellationToken = default)
        {
            return service.GetCACertificateChainFileAsync(ca, cancellationToken);
        }

        /// <summary>
        /// When a caller holds an AmpliaClient reference, the defaults written in this class's
        /// signatures apply; through an IAmpliaService reference the interface's defaults apply.
        /// Either way the values are forwarded explicitly, here null search parameters and no
        /// subscription filter.
        /// </summary>
        public Task<PaginatedSearchResponse<OrderSummary>> ListOrdersAsync(PaginatedSearchParams searchParams = null, Guid? subscriptionId =null)
        {
            return service.ListOrdersAsync(searchParams, subscriptionId);
        }

        public Task<PaginatedSearchResponse<OrderSummary>> ListOrdersPendingForUserAsync(string userSubject, bool excludeLocked = false,
            PaginatedSearchParams searchParams = null, Guid? subscriptionId = null, KeyMedia? keyMediaFilter = null)
        {
            return service.ListOrdersPendingForUserAsync(userSubject, excludeLocked, searchParams, subscriptionId, keyMediaFilter);
        }

        /// <summary>
        /// The generic overload yields an order typed by TParameters, while the non-generic one
        /// yields the untyped Order; both pass the request through untouched.
        /// </summary>
        public Task<Order<TParameters>> CreateOrderAsync<TParameters>(CreateOrderRequest2<TParameters> request)
            where TParameters : CertificateParameters
        {
            return service.CreateOrderAsync(request);
        }

        public Task<Order> CreateOrderAsync(CreateOrderRequest2 request)
        {
            return service.CreateOrderAsync(request);
        }

        public Task<Order<TParameters>> UpdateOrderAsync<TParameters>(Guid orderId, UpdateOrderRequest<TParameters> request)
            where TParameters:CertificateParameters
        {
            return service.UpdateOrderAsync(orderId, request);
        }

        /// <summary>
        /// Takes the same arguments as UpdateOrderAsync but its Task carries no order; it completes
        /// or faults according to the inner service alone.
        /// </summary>
        public Task SimulateUpdateOrderAsync<TParameters>(Guid orderId, UpdateOrderRequest<TParameters> request)
            where TParameters : CertificateParameters
        {
            return service.SimulateUpdateOrderAsync(orderId, request);
        }

        public Task<Order> GetOrderAsync(Guid orderId)
        {
            return service.GetOrderAsync(orderId);
        }

        public Task<Order<TParameters>> GetOrderAsync<TParameters>(Guid orderId)
            where TParameters : CertificateParameters
        {
            return service.GetOrderAsync<TParameters>(orderId);
        }


        public Task<string> GetOrderSecretAsync(Guid orderId)
        {
            return service.GetOrderSecretAsync(orderId);
        }

        public Task<string> GetOrderIssueQRCodeDataAsync(Guid orderId)
        {
            return service.GetOrderIssueQRCodeDataAsync(orderId);
        }

        public Task<byte[]> GetOrderIssueQRCodeImageAsync(Guid orderId)
        {
            return service.GetOrderIssueQRCodeImageAsync(orderId);
        }

        public Task<string> GetOrderIssueLinkAsync(Guid orderId, string returnUrl =null)
        {
            return service.GetOrderIssueLinkAsync(orderId, returnUrl);
        }

        public Task SendIssueEmailAsync(Guid orderId)
        {
            return service.SendIssueEmailAsync(orderId);
        }

        public Task SendIssueSmsAsync(Guid orderId)
        {
            return service.SendIssueSmsAsync(orderId);
        }

        /// <summary>
        /// Overload with an explicit SMS attempt number; the one-argument version passes no number,
        /// so any attempt counting is left to the service.
        /// </summary>
        public Task SendIssueSmsAsync(Guid orderId, int smsAttemptNumber)
        {
            return service.SendIssueSmsAsync(orderId, smsAttemptNumber);
        }

        public Task<Order> UnlockOrderAsync(Guid orderId)
        {
            return service.UnlockOrderAsync(orderId);
        }

        public Task DeleteOrderAsync(Guid orderId)
        {
            return service.DeleteOrderAsync(orderId);
        }

        /// <summary>
        /// Nulls for size, keyStore and subscriptionId are passed on as nulls; any fallback, such
        /// as AmpliaOptions.DefaultSubscriptionId, is applied by the inner service if at all.
        /// </summary>
        public Task<KeyModel> CreateRsaKeyAsync(string name, int? size = null, string keyStore=null, Guid? subscriptionId =null)
        {
            return service.CreateRsaKeyAsync(name, size, keyStore, subscriptionId);
        }

        /// <summary>
        /// The Protected variants add a pin, the same kind of value the sign and decrypt methods
        /// below take alongside the key id.
        /// </summary>
        public Task<KeyModel> CreateRsaKeyProtectedAsync(string name, string pin, int? size = null, string keyStore = null, Guid? subscriptionId = null)
        {
            return service.CreateRsaKeyProtectedAsync(name, pin, size, keyStore, subscriptionId);
        }

        public Task<KeyModel> CreateECKeyAsync(string name, string curveOid, string keyStore = null, Guid? subscriptionId = null)
        {
            return service.CreateECKeyAsync(name, curveOid, keyStore, subscriptionId);
        }

        public Task<KeyModel> CreateECKeyProtectedAsync(string name, string curveOid, string pin, string keyStore =null, Guid? subscriptionId = null)
        {
            return service.CreateECKeyProtectedAsync(name, curveOid, pin, keyStore, subscriptionId);
        }

        public Task<KeyModel> GetKeyAsync(Guid keyId)
        {
            return service.GetKeyAsync(keyId);
        }

        public Task<string> IssueCustomCsrAsync(Guid keyId, DigestAlgorithms digestAlgorithm, NameSpec subjectName = null)
        {
            return service.IssueCustomCsrAsync(keyId, digestAlgorithm, subjectName);
        }

        public Task<byte[]> SignHashWithKeyAsync(Guid keyId, string pin, byte[] hash, DigestAlgorithms digestAlgorithm)
        {
            return service.SignHashWithKeyAsync(keyId, pin, hash, digestAlgorithm);
        }

        public Task<byte[]> DecryptWithKeyAsync(Guid keyId, string pin, byte[] ciphertext, EncryptionAlgorithms algorithm)
        {
            return service.DecryptWithKeyAsync(keyId, pin, ciphertext, algorithm);
        }

        /// <summary>
        /// The sequence is handed over without being enumerated here, so when and how often it is
        /// enumerated is up to the service.
        /// </summary>
        public Task<List<byte[]>> DecryptBatchWithKeyAsync(Guid keyId, string pin, IEnumerable<CipherAlgorithmAndValueModel> items)
        {
            return service.DecryptBatchWithKeyAsync(keyId, pin, items);
        }

        public Task<Certificate> IssueCertificateAsync(Guid orderId, string csr)
        {
            return service.IssueCertificateAsync(orderId, csr);
        }

        public Task<Certificate> IssueCertificateAsync(Guid orderId, string csr, KeyMedia keyMedia)
        {
            return service.IssueCertificateAsync(orderId, csr, keyMedia);
        }

        public Task<Certificate> IssueCertificateAsync(Guid orderId, Guid keyId)
        {
            return service.IssueCertificateAsync(orderId, keyId);
        }

        public Task<IssuePkcs12CertificateResult> IssuePkcs12CertificateAsync(Guid orderId, string password, int? keySize = null)
        {
            return service.IssuePkcs12CertificateAsync(orderId, password, keySize);
        }

        /// <summary>
        /// Returns a session string together with the document to sign;
        /// CompleteAgreementSignatureAsync is the member that takes a session string back along
        /// with the signature bytes.
        /// </summary>
        public Task<(string session, ToSignDocumentModel model)> StartAgreementSignatureAsync(Guid orderId, string csr, KeyMedia? keyMedia =null)
        {
            return service.StartAgreementSignatureAsync(orderId, csr, keyMedia);
        }

        public Task<Certificate> CompleteAgreementSignatureAsync(string session, byte[] signature)
        {
            return service.CompleteAgreementSignatureAsync(session, signature);
        }

        public Task<PaginatedSearchResponse<CertificateSummary2>> ListCertificatesAsync(PaginatedSearchParams searchParams = null,
            bool validOnly = false, Guid? subscriptionId = null)
        {
            return service.ListCertificatesAsync(searchParams, validOnly, subscriptionId);
        }

        public Task<Certificate> GetCertificateAsync(Guid certificateId, bool fillContent = false)
        {
            return service.GetCertificateAsync(certificateId,fillContent);
        }

        public Task<Certificate<TParameters>> GetCertificateAsync<TParameters>(Guid certId, bool fillContent = false)
            where TParameters : CertificateParameters
        {
            return service.GetCertificateAsync<TParameters>(certId,fillContent);
        }

        public Task RevokeCertificateAsync(Guid certificateId)
        {
            return service.RevokeCertificateAsync(certificateId);
        }

        public Task<string> GetCertificateSignedAgreementLinkAsync(Guid certificateId)
        {
            return service.GetCertificateSignedAgreementLinkAsync(certificateId);
        }

        public Task<string> GetCertificateSignedAgreementLinkAsync(Guid certificateId, bool absoluteUrl)
        {
            return service.GetCertificateSignedAgreementLinkAsync(certificateId, absoluteUrl);
        }

        /// <summary>
        /// The IssueSession returned here is the type taken by every confirmation and completion
        /// method below, so it is the state carried through a secret-based issue flow.
        /// </summary>
        public Task<IssueSession> StartIssueProcedureAsync(string secret)
        {
            return service.StartIssueProcedureAsync(secret);
        }

        public Task StartIssueProcedureConfirmationAsync(IssueSession session)
        {
            return service.StartIssueProcedureConfirmationAsync(session);
        }

        public Task StartIssueProcedureConfirmationAsync(IssueSession session, string appHashString)
        {
            return service.StartIssueProcedureConfirmationAsync(session, appHashString);
        }

        public Task StartIssueProcedureConfirmationAsync(IssueSession session, string appHashString, int smsAttemptNumber)
        {
            return service.StartIssueProcedureConfirmationAsync(session, appHashString, smsAttemptNumber);
        }

        /// <summary>
        /// The boolean from the service is returned as is; this layer neither retries nor throws on
        /// false.
        /// </summary>
        public Task<bool> CompleteIssueProcedureConfirmationAsync(IssueSession session, string code)
        {
            return service.CompleteIssueProcedureConfirmationAsync(session, code);
        }

        public Task<Certificate> CompleteIssueProcedureAsync(IssueSession session, string csr)
        {
            return service.CompleteIssueProcedureAsync(session, csr);
        }

        public Task<Certificate> CompleteIssueProcedureAsync(IssueSession session, string csr, KeyMedia keyMedia)
        {
            return service.CompleteIssueProcedureAsync(session, csr, keyMedia);
        }

        public Task<ToSignDocumentModel> StartIssueProcedureAgreementSignatureAsync(IssueSession session, string csr, KeyMedia? keyMedia)
        {
            return service.StartIssueProcedureAgreementSignatureAsync(session, csr, keyMedia);
        }

        public Task<Certificate> CompleteIssueProcedureAgreementSignatureAsync(IssueSession session, byte[] signature)
        {
            return service.CompleteIssueProcedureAgreementSignatureAsync(session, signature);
        }

        public Task ApproveCertificateAsync(Guid certificateId)
        {
            return service.ApproveCertificateAsync(certificateId);
        }

        /// <summary>
        /// Only member with a required CancellationToken; the others either have none or default
        /// it, as GetCAAsync and GetCACertificateChainFileAsync do.
        /// </summary>
        public Task EnsureHealthyAsync(CancellationToken ct)
        {
            return service.EnsureHealthyAsync(ct);
        }
    }
}
