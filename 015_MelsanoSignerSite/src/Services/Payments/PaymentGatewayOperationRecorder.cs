/*
 * Persists a PaymentGatewayOperationEntry as a PaymentGatewayOperation row, giving it a new Guid
 * and the ITimeService date and passing every text field through GatewayResponseSanitizer on the
 * way in. Any failure is logged and swallowed, so callers can await it inside their own error
 * handling.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.Payments;

/// <summary>
/// Records <see cref="PaymentGatewayOperation"/> entries using a dedicated,
/// short-lived service scope and its own database connection.
/// </summary>
public class PaymentGatewayOperationRecorder : IPaymentGatewayOperationRecorder
{
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<PaymentGatewayOperationRecorder> logger;

    public PaymentGatewayOperationRecorder(IServiceScopeFactory scopeFactory, ILogger<PaymentGatewayOperationRecorder> logger)
    {
        this.scopeFactory = scopeFactory;
        this.logger = logger;
    }

    /// <inheritdoc />
    public async Task RecordAsync(PaymentGatewayOperationEntry entry, CancellationToken ct = default)
    {
        try
        {
            // A fresh scope gives a separate AppDbContext, so SaveChangesAsync writes only this
            // row and leaves any tracked changes in the caller's context unsaved.
            using var scope = scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var timeService = scope.ServiceProvider.GetRequiredService<ITimeService>();

            // Sanitize masks card numbers and secret JSON values and caps each of ErrorMessage,
            // RawResponse and Details at MaxLength (8192) characters; a null field stays null.
            db.PaymentGatewayOperations.Add(new PaymentGatewayOperation
            {
                Id = Guid.NewGuid(),
                Date = timeService.GetDateNow(),
                Gateway = entry.Gateway,
                GatewayAccountKey = entry.GatewayAccountKey,
                Type = entry.Type,
                Status = entry.Status,
                Value = entry.Value,
                SubscriptionId = entry.SubscriptionId,
                InvoiceId = entry.InvoiceId,
                GatewayInvoiceId = entry.GatewayInvoiceId,
                GatewayInvoiceKey = entry.GatewayInvoiceKey,
                LrCode = entry.LrCode,
                ErrorCode = entry.ErrorCode,
                ErrorMessage = GatewayResponseSanitizer.Sanitize(entry.ErrorMessage),
                RawResponse = GatewayResponseSanitizer.Sanitize(entry.RawResponse),
                Details = GatewayResponseSanitizer.Sanitize(entry.Details)
            });

            // A cancelled ct surfaces as an exception that the catch below logs like any other
            // failure.
            await db.SaveChangesAsync(ct);
        }
        catch (Exception ex)
        {
            // never rethrown — recording must not interfere with the caller
            logger.LogError(ex, "Failed to record payment gateway operation {OperationType} ({OperationStatus})",
                entry.Type, entry.Status);
        }
    }
}
