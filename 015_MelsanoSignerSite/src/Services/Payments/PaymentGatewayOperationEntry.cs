/*
 * Builds an in-memory description of one payment gateway call, which
 * PaymentGatewayOperationRecorder later turns into a stored row. A static factory sets the status:
 * Success, Failure from a PaymentGatewayException, LrFailure for a refused charge with a code, or
 * Info. The fluent ForInvoice, ForGatewayInvoice and WithValue calls then attach invoice links and
 * the amount, each returning the same instance. Value and GatewayAccountKey are filled only while
 * still null, so the order of the chain decides which amount is kept.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.Payments;

public class PaymentGatewayOperationEntry
{
    /// <summary>
    /// The maximum length of <see cref="ErrorMessage"/>.
    /// </summary>
    public const int ErrorMessageMaxLength = 1000;

    /// <summary><see cref="ErrorCode"/> used when a Redecard transaction was refused</summary>
    public const string LrErrorCode = "Lr";

    public PaymentGatewayOperationTypes Type { get; set; }
    public PaymentGatewayOperationStatus Status { get; set; }
    public PaymentGatewayTypes Gateway { get; set; }

    public string? GatewayAccountKey { get; set; }
    public decimal? Value { get; set; }
    public Guid? SubscriptionId { get; set; }
    public int? InvoiceId { get; set; }
    public Guid? GatewayInvoiceId { get; set; }
    public string? GatewayInvoiceKey { get; set; }

    /// <summary>Redecard return code of a refused transaction</summary>
    public string? LrCode { get; set; }

    /// <summary>
    /// Error code derived from the gateway's error template.
    /// This is <see cref="LrErrorCode"/> for refused Redecard transactions.
    /// </summary>
    public string? ErrorCode { get; set; }

    /// <summary>
    /// Filled by Failure with the template text, sanitized and cut to ErrorMessageMaxLength, or by
    /// LrFailure with a fixed message naming the code.
    /// </summary>
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Copied unsanitized from the exception; PaymentGatewayOperationRecorder sanitizes it when
    /// writing.
    /// </summary>
    public string? RawResponse { get; set; }
    public string? Details { get; set; }

    public static PaymentGatewayOperationEntry Success(PaymentGatewayOperationTypes type, PaymentGatewayTypes gateway)
    {
        return new PaymentGatewayOperationEntry
        {
            Type = type,
            Gateway = gateway,
            Status = PaymentGatewayOperationStatus.Succeeded
        };
    }

    /// <summary>
    /// ErrorCode and ErrorMessage both come from the exception's template; a null template gives
    /// the code UnknownError and a null message.
    /// </summary>
    public static PaymentGatewayOperationEntry Failure(PaymentGatewayOperationTypes type, PaymentGatewayException exception)
    {
        return new PaymentGatewayOperationEntry
        {
            Type = type,
            Gateway = exception.PaymentGateway,
            Status = PaymentGatewayOperationStatus.Failed,
            ErrorCode = getErrorCode(exception.GatewayErrorTemplate),
            ErrorMessage = truncate(GatewayResponseSanitizer.Sanitize(exception.GatewayErrorTemplate?.ToString())),
            RawResponse = exception.RawResponse
        };
    }

    /// <summary>
    /// Entry for a Redecard transaction refused with a non-success <c>Lr</c> code.
    /// </summary>
    public static PaymentGatewayOperationEntry LrFailure(PaymentGatewayOperationTypes type, PaymentGatewayTypes gateway, string lrCode)
    {
        return new PaymentGatewayOperationEntry
        {
            Type = type,
            Gateway = gateway,
            Status = PaymentGatewayOperationStatus.Failed,
            LrCode = lrCode,
            ErrorCode = LrErrorCode,
            ErrorMessage = $"Transaction refused with LR code {lrCode}"
        };
    }

    /// <summary>
    /// Details is cut to ErrorMessageMaxLength characters; null details stay null.
    /// </summary>
    public static PaymentGatewayOperationEntry Info(PaymentGatewayOperationTypes type, PaymentGatewayTypes gateway, string? details)
    {
        return new PaymentGatewayOperationEntry
        {
            Type = type,
            Gateway = gateway,
            Status = PaymentGatewayOperationStatus.Info,
            Details = truncate(details)
        };
    }

    /// <summary>
    /// Overwrites InvoiceId and SubscriptionId from the invoice but fills Value only while it is
    /// null, so an amount set earlier by WithValue or ForGatewayInvoice is kept. A null invoice
    /// leaves the entry unchanged.
    /// </summary>
    public PaymentGatewayOperationEntry ForInvoice(Invoice? invoice)
    {
        if (invoice != null)
        {
            InvoiceId = invoice.Id;
            SubscriptionId = invoice.SubscriptionId;
            Value ??= invoice.Value;
        }
        return this;
    }

    public PaymentGatewayOperationEntry ForGatewayInvoice(GatewayInvoice? gatewayInvoice)
    {
        if (gatewayInvoice != null)
        {
            GatewayInvoiceId = gatewayInvoice.Id;
            GatewayInvoiceKey = gatewayInvoice.GatewayInvoiceKey;
            GatewayAccountKey ??= gatewayInvoice.GatewayAccountKey;
            Value ??= gatewayInvoice.Value;
            // Uses the Invoice reference when it is set; the next line falls back to
            // gatewayInvoice.InvoiceId when that reference is null.
            ForInvoice(gatewayInvoice.Invoice);
            InvoiceId ??= gatewayInvoice.InvoiceId;
        }
        return this;
    }

    /// <summary>
    /// Replaces Value even with null, and a null here lets a later ForGatewayInvoice or ForInvoice
    /// supply the amount. Example: WithValue(null).ForGatewayInvoice(g) ends with g.Value.
    /// </summary>
    public PaymentGatewayOperationEntry WithValue(decimal? value)
    {
        Value = value;
        return this;
    }

    private static string getErrorCode(IGatewayErrorTemplate? template)
    {
        if (template == null)
        {
            return "UnknownError";
        }

        // Order is priority: the first candidate whose flag is true names the code, so a template
        // with both InvoiceIsAlreadyPaid and CardToken errors yields InvoiceIsAlreadyPaid. The
        // collection flags are true only for a non-null, non-empty collection.
        var candidates = new List<(string Code, bool Found)>
        {
            (nameof(IGatewayErrorTemplate.InvoiceIsAlreadyPaid), template.InvoiceIsAlreadyPaid),
            (nameof(IGatewayErrorTemplate.CardToken), template.CardToken?.Count > 0),
            (nameof(IGatewayErrorTemplate.CardDescription), template.CardDescription?.Count > 0),
            (nameof(IGatewayErrorTemplate.CustomerZipCode), template.CustomerZipCode?.Count > 0),
            (nameof(IGatewayErrorTemplate.CustomerStreet), template.CustomerStreet?.Count > 0),
            (nameof(IGatewayErrorTemplate.CustomerNeighborhood), template.CustomerNeighborhood?.Count > 0),
            (nameof(IGatewayErrorTemplate.InvoiceDueDate), template.InvoiceDueDate?.Count > 0),
            (nameof(IGatewayErrorTemplate.InvoiceOrderId), template.InvoiceOrderId?.Count > 0)
        };

        // When no flag is true, Find returns the default tuple whose Code is null, which the ??
        // turns into UnknownError.
        return candidates.Find(f => f.Found).Code ?? "UnknownError";
    }

    /// <summary>
    /// Used for both ErrorMessage and Details; a 1500-character value keeps its first 1000
    /// characters.
    /// </summary>
    private static string? truncate(string? value)
    {
        return value == null || value.Length <= ErrorMessageMaxLength
            ? value
            : value[..ErrorMessageMaxLength];
    }
}
