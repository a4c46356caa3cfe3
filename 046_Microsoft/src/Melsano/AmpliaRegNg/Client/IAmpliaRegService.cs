/*
 * Contract for the client of the registration-authority site: certificate issuing, pre-approved
 * and regular orders, holder data and files, certificate types, order status history, and lookups
 * keyed by cpf or cnpj. Every call is asynchronous and takes an optional cancellation token. The
 * prepare, start and send-instructions calls return wrapper results that turn the site's relative
 * waits into absolute times, while the other calls return the site's response models directly.
 * IAmpliaRegIntegrationBuilder gives registration code the service collection to add to.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Client
{
    /// <summary>
    /// Client of the registration-authority site's API (the calls AmpliaRegService implements).
    /// </summary>
    public interface IAmpliaRegService
    {
        Task<PrepareCertificateIssuingResult> PrepareCertificateIssuingAsync(PrepareCertificateIssuingRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the same request as PrepareCertificateIssuingAsync but returns the derived result
        /// whose Response is typed as PrepareCertificateIssuingResponse2.
        /// </summary>
        Task<PrepareCertificateIssuingResult2> PrepareCertificateIssuing2Async(PrepareCertificateIssuingRequest request, CancellationToken cancellationToken = default);
        Task<StartCertificateIssuingResult> StartCertificateIssuingAsync(PublicStartCertificateIssuingRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike prepare and start, this returns the raw response with no expiry conversion.
        /// </summary>
        Task<CompleteCertificateIssuingResponse> CompleteCertificateIssuingAsync(CompleteCertificateIssuingRequest request, CancellationToken cancellationToken = default);
        Task<CreatePreApprovedOrderResponse> CreatePreApprovedOrderAsync<TParams>(CreatePreApprovedOrderOptions<TParams> options, CancellationToken cancellationToken = default) where TParams : CreatePreApprovedOrderParameters;
        /// <summary>
        /// Same as the overload above except that holder files use HolderFileReference2, with a
        /// free-text type and optional subtype and document part.
        /// </summary>
        Task<CreatePreApprovedOrderResponse> CreatePreApprovedOrderAsync<TParams>(CreatePreApprovedOrderOptions2<TParams> options, CancellationToken cancellationToken = default) where TParams : CreatePreApprovedOrderParameters;
        Task<PreApprovedOrderResponse> GetPreApprovedOrderAsync(string number, CancellationToken cancellationToken = default);
        Task<OrderModel<BrazilOrderParameters, BrazilHolderParameters>> GetBrazilOrderAsync(string number, CancellationToken cancellationToken = default);
        /// <summary>
        /// The caller chooses the classes the order and holder parameters are read into, and passes
        /// the certificate format with the order number.
        /// </summary>
        Task<OrderModel<TOrderParams, THolderParams>> GetOrderAsync<TOrderParams, THolderParams>(string number, CertificateFormats certificateFormat, CancellationToken cancellationToken = default) where TOrderParams : class where THolderParams : class;
        Task<GetIssueKeyOneResponse> GetIssueKeyOneAsync(string number, CancellationToken cancellationToken = default);
        /// <summary>
        /// The result's CanResendOn tells when another send may be tried, when the site gives it.
        /// </summary>
        Task<SendCertificateIssueInstructionsResult> SendCertificateIssueInstructionsAsync(string number, CancellationToken cancellationToken = default);
        Task<OrderCreateResponse> CreateOrderAsync<TParams>(OrderCreateRequest<TParams> request, CancellationToken cancellationToken = default) where TParams : CreateOrderParameters;
        Task PreFillHolderAsync<TParams>(string number, UpdateHolderInformationRequest<TParams> request, CancellationToken cancellationToken = default) where TParams : UpdateHolderInformationParameters;
        Task<List<CertificateTypeSummary>> ListCertificateTypesAsync(CertificateTypeListParameters searchParameters = null, CancellationToken cancellationToken = default);
        Task<RfbQueryResponse> PerformRfbQueryAsync(string cpf, DateTime birthDate, string cnpj = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the birth date as a string instead of a DateTime; cnpj is optional in both
        /// overloads.
        /// </summary>
        Task<RfbQueryResponse> PerformRfbQueryAsync(string cpf, string birthDate, string cnpj = null, CancellationToken cancellationToken = default);
        Task<CheckBioEnrollmentResponse> CheckBioEnrollmentAsync(string cpf, CancellationToken cancellationToken = default);
        Task<PaginatedSearchResponse<OrderStatusTransitionModel>> ListOrderStatusTransitionsAsync(OrderStatusTransitionSearchParams searchParameters, CancellationToken cancellationToken = default);
        /// <summary>
        /// Each file is given either by an UploadId from an earlier upload or by Content or Path to
        /// upload now.
        /// </summary>
        Task<AddHolderFilesResponse> AddHolderFilesAsync(string number, List<HolderFileReference2> holderFiles, HolderTypeReference holderType, CancellationToken cancellationToken = default);
        Task<bool> ValidatePhoneNumberAsync(string phoneNumber, CancellationToken cancellationToken = default);
        Task CancelOrderAsync(string identifier, OrderCancelRequest request, CancellationToken cancellationToken = default);
    }

    public interface IAmpliaRegIntegrationBuilder
    {
        /// <summary>
        /// Registrations made through the builder go into this collection.
        /// </summary>
        Microsoft.Extensions.DependencyInjection.IServiceCollection Services { get; }
    }
}
