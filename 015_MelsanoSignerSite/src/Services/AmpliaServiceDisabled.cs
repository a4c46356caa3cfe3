/*
 * Implements IAmpliaService so that every call fails: IsConfigured reports false and each of the
 * nine operations throws the exception built by the injected ExceptionBuilder for
 * ErrorCodes.AmpliaServiceInactive. Because the expression bodies throw directly instead of
 * returning a faulted Task, the exception reaches the caller when the method is called, before
 * anything is awaited. Callers can check IsConfigured first to avoid the throw.
 */
using Melsano.Amplia.Client;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Api;
using SubscriptionModel = Melsano.Amplia.Api.Subscriptions.SubscriptionModel;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Amplia service (disabled)
/// </summary>
public class AmpliaServiceDisabled : IAmpliaService
{
    #region Dependencies

    private readonly ExceptionBuilder exception;

    #endregion

    #region Public Properties

    /// <summary>
    /// Indicates whether Amplia is configured or not
    /// </summary>
    public bool IsConfigured => false;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor method
    /// </summary>
    public AmpliaServiceDisabled(ExceptionBuilder exception)
    {
        this.exception = exception;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Every method here ignores its arguments and throws, so none of them ever returns a Task.
    /// </summary>
    public Task<Certificate> GetCertificateAsync(Guid certificateId, bool fillContent) => throw Ex();
    public Task<PaginatedSearchResponse<CertificateSummary2>> ListCertificatesAsync(PaginatedSearchParams searchParams, bool validOnly) => throw Ex();
    public Task<PaginatedSearchResponse<OrderSummary>> ListOrdersPendingForUserAsync(string userSubject, bool excludeLocked = false, PaginatedSearchParams searchParams = null, Guid? subscriptionId = null, KeyMedia? keyMediaFilter = null) => throw Ex();
    public Task<Order> GetOrderAsync(Guid orderId) => throw Ex();
    public Task<Certificate> IssueCertificateAsync(Guid orderId, string csr, KeyMedia keyMedia) => throw Ex();
    public Task<SubscriptionModel> GetOrCreatePersonalSubscriptionAsync(string subject) => throw Ex();
    public Task<KeyModel> CreateRsaKeyProtectedAsync(string name, string pin, int? size = null, string keyStore = null, Guid? subscriptionId = null) => throw Ex();
    public Task<KeyModel> GetKeyAsync(Guid keyId) => throw Ex();
    public Task<byte[]> SignHashWithKeyAsync(Guid keyId, string pin, byte[] hash, DigestAlgorithms digestAlgorithm) => throw Ex();

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds a new exception on each call, always with the same inactive-service error code.
    /// </summary>
    private Exception Ex() => exception.Api(ErrorCodes.AmpliaServiceInactive);
    
    #endregion
}
