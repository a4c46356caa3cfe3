using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Orders
{
    /// <summary>
    /// Full Order view returned by the first-generation order API, adding edit, delete and key
    /// media details to OrderSummary.
    /// </summary>
    public class OrderModel : OrderSummary
    {
        /// <summary>
        /// True if the Order may be deleted, false otherwise.
        /// </summary>
        public bool CanDelete { get; set; }

        /// <summary>
        /// True if the Order may be edited, false otherwise. If true, the client may send an
        /// <see cref="UpdateOrderRequest{TParameters}"/> to this Order's resource.
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// The Key Medias that the Certificate Authority requires for the certificate being ordered.
        /// </summary>
        public List<KeyMedia> KeyMediaConstraints { get; set; }

        /// <summary>
        /// Present when the associated Template is from Cryptotech and has any of its ICP Brasil fields specified, otherwise null.
        /// </summary>
        public PkiBrazilOrderFieldsModel PkiBrazil { get; set; }
    }

    /// <summary>
    /// Untyped variant: Parameters holds the format-specific object as deserialized, with no
    /// compile-time shape.
    /// </summary>
    public class OrderModel2 : BaseOrderModel2
    {
        /// <summary>
        /// Its shape depends on the Order's Format.
        /// </summary>
        public object Parameters { get; set; }
    }

    /// <summary>
    /// Typed variant for callers that know the certificate format in advance.
    /// </summary>
    public class OrderModel2<TParameters> : BaseOrderModel2
        where TParameters : CertificateFormatting.CertificateParameters
    {
        /// <summary>
        /// Typed to the CertificateParameters subclass that matches the Order's Format.
        /// </summary>
        public TParameters Parameters { get; set; }
    }

    /// <summary>
    /// Shared base for both OrderModel2 variants; it repeats the flags of OrderModel but has no
    /// PkiBrazil field.
    /// </summary>
    public abstract class BaseOrderModel2 : OrderSummary
    {
        /// <summary>
        /// True if the Order may be deleted, false otherwise.
        /// </summary>
        public bool CanDelete { get; set; }

        /// <summary>
        /// True if the Order may be edited, false otherwise. If true, the client may send an
        /// <see cref="UpdateOrderRequest{TParameters}"/> to this Order's resource.
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// The Key Medias that the Certificate Authority requires for the certificate being ordered.
        /// </summary>
        public List<KeyMedia> KeyMediaConstraints { get; set; }
    }

    /// <summary>
    /// Common Order fields returned by list and detail endpoints.
    /// </summary>
    public class OrderSummary
    {
        /// <summary>
        /// Id, owning subscription and creation time, all set by the service.
        /// </summary>
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public DateTimeOffset DateCreated { get; set; }

        /// <summary>
        /// <para>
        /// The ID of a Certificate Authority that must be used to issue the certificate requested by this Order,
        /// or null if the subscription associated with this Order has a default Certificate Authority.
        /// </para>
        /// <para>
        /// If this value is null, then a default Certificate Authority is required to exist for the subscription
        /// handling this Order.
        /// </para>
        /// </summary>
        public Guid? CAId { get; set; }

        /// <summary>
        /// <para>
        /// The ID of a Template that helps dictate the structure of the certificate requested by this Order,
        /// or null if no Template is required.
        /// </para>
        /// <para>
        /// On issuance of the certificate, the underlying Subject Template will be constructed depending on the
        /// values found in this Template.
        /// </para>
        /// </summary>
        public Guid? TemplateId { get; set; }

        /// <summary>
        /// <para>
        /// Deprecated. The name of the thing intended certified by this Ordered certificate.
        /// </para>
        /// </summary>
        [Obsolete("Use property Alias instead")]
        public string Name { get; set; }

        /// <summary>
        /// The name or alias of the thing intended certified by this Ordered certificate.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// <para>
        /// The type of certificate to be issued.
        /// </para>
        /// </summary>
        /// <remarks>
        /// May be null for non-CMS templates.
        /// </remarks>
        public string CertificateType { get; set; }

        /// <summary>
        /// <para>
        /// The organization or person who owns this OrderSummary.
        /// </para>
        /// </summary>
        public string SubjectIdentifier { get; set; }

        /// <summary>
        /// <para>
        /// The name of the organization or person who owns this OrderSummary.
        /// </para>
        /// <para>
        /// It is not meant to uniquely identify an organization or user and may be duplicated.
        /// </para>
        /// </summary>
        public string SubjectDisplayName { get; set; }

        /// <summary>
        /// Subject email address, which may be null.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// <para>
        /// The ID of the certificate issued following the Order's issuance, or null if the Order still
        /// hasn't finished.
        /// </para>
        /// </summary>
        public Guid? CertificateId { get; set; }

        /// <summary>
        /// <para>
        /// Indicates the Order's issuance state.
        /// </para>
        /// </summary>
        public OrderStatus Status { get; set; }

        /// <summary>
        /// <para>
        /// The kind of certificate ordered - Authentication, Signature or Dual Use.
        /// </para>
        /// </summary>
        public CertificateKinds Kind { get; set; }

        /// <summary>
        /// <para>
        /// The format of the certificate ordered - CMS, PKCS10 or PKCS9.
        /// </para>
        /// </summary>
        public CertificateFormats Format { get; set; }

        /// <summary>
        /// <para>
        /// Determines whether the account will wait until the certificate is approved to actually issue after the order is completed.
        /// </para>
        /// </summary>
        public bool IssuePendingApproval { get; set; }
    }

    /// <summary>
    /// Available information for use in certificates issued in Brazil.
    /// </summary>
    public class PkiBrazilOrderFieldsModel
    {
        /// <summary>
        /// Fiscal identifictor for brazilian individuals.
        /// </summary>
        public string Cpf { get; set; }

        /// <summary>
        /// Fiscal identifictor for brazilian corporations.
        /// </summary>
        public string Cnpj { get; set; }

        /// <summary>
        /// The company name the certificate is issued to.
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// The individual's date of birth.
        /// </summary>
        /// <remarks>Expected format is ddMMyyyy.</remarks>
        public string BirthDate { get; set; }

        /// <summary>
        /// The state where the certificate holder belongs to the bar association.
        /// </summary>
        public string OabUF { get; set; }

        /// <summary>
        /// The numeric identifier of the certificate holder on the bar association.
        /// </summary>
        public string OabNumero { get; set; }

        /// <summary>
        /// The RG document issuer of the individual.
        /// </summary>
        public string RGEmissor { get; set; }

        /// <summary>
        /// The state where the RG document was issued.
        /// </summary>
        public string RGEmissorUF { get; set; }

        /// <summary>
        /// The identification numeric value of the RG document.
        /// </summary>
        public string RGNumero { get; set; }
    }
}
