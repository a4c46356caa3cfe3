/*
 * Declares a service that creates orders from typed parameters and keeps holder parameters,
 * storing, reading, reusing and validating them. It also creates and updates certificate types and
 * supplies the subject name, identifier and label for an order. The generic members leave the
 * parameter type to the caller. GetOrderParameters and GetHolderParameters restrict it to
 * reference types.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Pki;

namespace Melsano.AmpliaRegNg.Site.Services.Formats;

public interface ICertificateFormatService
{
    /// <summary>
    /// Flag paired with FillFromCsr, stating whether this service can fill an order from a CSR.
    /// </summary>
    bool CanFillFromCsr { get; }

    Task<Order> CreateOrderAsync<TParams, TCertificateType>(
        TParams parameters,
        TCertificateType type,
        OrderCreationContext context = null);

    void UpdateHolderParameters<TParams>(Holder holder, TParams parameters);

    void ReuseHolderParameters(Holder holder, Holder reusedHolder);

    TParams GetOrderParameters<TParams>(Order order) where TParams : class;

    TParams GetHolderParameters<TParams>(Holder holder) where TParams : class;

    Task<CertificateParameters> GetOrderCertificateParametersAsync(Order order);

    Dictionary<string, StateModel> States { get; }

    List<NameValue> GetHolderInfo(Order order);

    List<List<NameValue>> GetDocumentHolderInfo(Order order);

    string GetHolderIdentifierWithLabel(Order order);

    void ValidateHolderParameters<TParams>(
        Order order,
        TParams parameters,
        BusinessService business);


    string GetCertificateTypeDenominator(Order order);

    void UpdateCertificateType(CertificateType certificateType, CertificateTypeBaseRequest request);

    CertificateType CreateCertificateType(CertificateTypeCreateRequest request);

    /// <summary>
    /// Unlike CreateOrderAsync, this is synchronous and takes a certificate type entity plus the
    /// business service.
    /// </summary>
    Order CreatePreApprovedOrder<TParams>(
            CertificateType certificateType,
            TParams request,
            BusinessService business);

    void FillFromCsr(Order order, Csr csr);

    /// <summary>
    /// Receives and returns a PrepareCertificateIssuingResponse2, so callers should keep the
    /// returned instance.
    /// </summary>
    PrepareCertificateIssuingResponse2 FillPrepareCertificateIssuingResponse(PrepareCertificateIssuingRequest request, Order order, PrepareCertificateIssuingResponse2 response);

    string GetSubjectName(Order order);
    string GetSubjectIdentifierLabel(Order order);
    string GetSubjectIdentifier(Order order);
}
