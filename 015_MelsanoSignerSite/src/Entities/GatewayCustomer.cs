/*
 * Links a subscription to its customer record at a payment gateway. It holds the gateway's keys,
 * the gateway type as a string code, an optional default payment method, and the saved credit
 * cards, one of which may be selected.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

public class GatewayCustomer
{
    public Guid Id { get; set; }

    [MaxLength(64)]
    public string GatewayCustomerKey { get; set; }

    /// <summary>
    /// The gateway account the customer was created in; null for customers created before
    /// accounts were recorded.
    /// </summary>
    [MaxLength(64)]
    public string GatewayAccountKey { get; set; }

    [NotMapped]
    public PaymentGatewayTypes PaymentGateway { get; set; }

    [Required, MaxLength(10)]
    public string PaymentGatewayCode
    {
        get => EnumEncoding.GetCode(PaymentGateway);
        set => PaymentGateway = EnumEncoding.GetValue<PaymentGatewayTypes>(value);
    }

    [MaxLength(200)]
    public string ErrorsGatewayJsonBlobStorageId { get; set; }

    public Guid SubscriptionId { get; set; }

    public Subscription Subscription { get; set; }

    [NotMapped]
    public PaymentMethodTypes? DefaultPaymentMethodType { get; set; }

    /// <summary>
    /// A null default method is stored as a null column and read back as null; any other code is
    /// decoded through EnumEncoding.
    /// </summary>
    [MaxLength(11)]
    public string DefaultPaymentMethodTypeCode
    {
        get => DefaultPaymentMethodType is { } type ? EnumEncoding.GetCode(type) : null;
        set => DefaultPaymentMethodType = value is null ? null : EnumEncoding.GetValue<PaymentMethodTypes>(value);
    }

    /// <summary>
    /// Null when no card is selected. The selected card is a separate reference from the
    /// Creditcards list.
    /// </summary>
    public Guid? SelectedCreditcardId { get; set; }

    public Creditcard SelectedCreditcard { get; set; }

    public List<Creditcard> Creditcards { get; set; }
}
