/*
 * Contract for asynchronously recording one payment gateway operation entry, with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Payments;

public interface IPaymentGatewayOperationRecorder
{
    Task RecordAsync(PaymentGatewayOperationEntry entry, CancellationToken ct = default);
}
