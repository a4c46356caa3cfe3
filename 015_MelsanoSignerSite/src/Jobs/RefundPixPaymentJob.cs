/*
 * Requests refunds at the GerenciaNet gateway for each Pix payment of one charge that has no
 * refunds recorded yet. RunAsync uses the charge id as the execution name and runs runAsync.
 * runAsync queries the charge and does nothing unless the charge is concluded. It then asks for a
 * refund of each payment's full value. A failed query is logged and rethrown as a gateway API
 * error, while a failed refund of one payment is only logged, so the remaining payments are still
 * tried.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.GerenciaNet.Api;
using Melsano.GerenciaNet.Client;
using Melsano.GerenciaNet.Api.Common;
using Melsano.GerenciaNet.Api.Pix.Request;
using Melsano.GerenciaNet.Api.Pix.Response;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Jobs;

public class RefundPixPaymentJob : BaseJob, IRefundPixPaymentJob
{
    private readonly IGerenciaNetService gerenciaNetService;
    private readonly ExceptionBuilder exception;
    private readonly ILogger<RefundPixPaymentJob> logger;

    public RefundPixPaymentJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        IGerenciaNetService gerenciaNetService,
        ExceptionBuilder exception,
        ILogger<RefundPixPaymentJob> logger) : base(loggerFactory, executionLocator)
    {
        this.gerenciaNetService = gerenciaNetService;
        this.exception = exception;
        this.logger = logger;
    }

    public async Task RunAsync(string chargeId, IJobCancellationToken jct)
    {
        await base.RunAsync(chargeId, jct, (ct) => runAsync(chargeId, ct));
    }

    private async Task runAsync(string chargeId, CancellationToken ct)
    {
        CobrancaResponse Charge;
        try
        {
            // Query the charge at the gateway
            Charge = await gerenciaNetService.ConsultarCobrancaAsync(chargeId);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error refunding pix authentication in gateway with ChargeId " + chargeId);
            // Raising an API error here makes the job run fail instead of ending quietly without a
            // charge.
            throw exception.Api(ErrorCodes.GATEWAY_ERROR);
        }

        // Charges in any other status are left alone and nothing is logged.
        if (Charge.Status != CobrancaStatus.CONCLUIDA)
        {
            return;
        }

        if (Charge.Pix != null)
        {
            foreach (var pixPayment in Charge.Pix)
            {
                try
                {
                    // Only a null Devolucoes counts as not yet refunded. An empty but non-null
                    // list is skipped like one that holds refunds.
                    if (pixPayment.Devolucoes == null)
                    {
                        //Refund Pix Payment
                        var request = new SolicitarDevolucaoRequest()
                        {
                            Valor = pixPayment.Valor
                        };

                        // The refund is requested against the payment's EndToEndId and this charge
                        // id, for the payment's whole Valor.
                        await gerenciaNetService.SolicitarDevolucaoAsync(pixPayment.EndToEndId, chargeId, request);
                        logger.LogInformation("The refund for Pix authentication with ChargeId " + chargeId + " was requested");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error refunding the Pix Payment with EndToEndId " + pixPayment.EndToEndId + " and ChargeId " + chargeId);
                }
            }
        }
    }
}
