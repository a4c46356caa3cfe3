/*
 * Hangfire job that, given a charge id, looks the charge up through IGerenciaNetService. Only when
 * its Status is CONCLUIDA does it call SolicitarDevolucaoAsync for each Pix entry on the charge
 * that has no Devolucoes yet, asking for that entry's full Valor; the log messages call this a
 * refund of a Pix authentication. A failed lookup is logged and rethrown as an API error with
 * ErrorCodes.GeneralException. A failure on one Pix entry is only logged, so the remaining entries
 * are still attempted.
 */
using Hangfire;
using Melsano.GerenciaNet.Api;
using Melsano.GerenciaNet.Api.Common;
using Melsano.GerenciaNet.Api.Pix.Request;
using Melsano.GerenciaNet.Api.Pix.Response;
using Melsano.GerenciaNet.Client;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;

namespace Melsano.Signer.Site.Jobs
{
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
            ILogger<RefundPixPaymentJob> logger)
            : base(loggerFactory, executionLocator)
        {
            this.gerenciaNetService = gerenciaNetService;
            this.exception = exception;
            this.logger = logger;
        }
        #region jobs
        public async Task RunAsync(string chargeId, IJobCancellationToken jct)
        {
            // The charge id doubles as the execution label passed to BaseJob.
            await base.RunAsync(chargeId, jct, ct => runAsync(chargeId, ct)
            );
        }
        #endregion
        #region privates

        private async Task runAsync(string chargeId, CancellationToken ct)
        {
            CobrancaResponse charge;

            try
            {
                charge = await gerenciaNetService.ConsultarCobrancaAsync(chargeId);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error refunding pix authentication in gateway with ChargeId " + chargeId);
                throw exception.Api(ErrorCodes.GeneralException);
            }

            // Any other status returns without a request, so a charge that is not yet CONCLUIDA is
            // left untouched.
            if (charge.Status != CobrancaStatus.CONCLUIDA)
                return;

            var receivedPix = charge.Pix;

            if (receivedPix is not null)
            {
                foreach (var pixPayment in receivedPix)
                {
                    try
                    {
                        // Entries that already have Devolucoes are skipped, so rerunning the job
                        // for the same charge does not ask again for those entries.
                        if (pixPayment.Devolucoes is null)
                        {
                            // The request carries the entry's own Valor, the whole amount received
                            // in that Pix entry.
                            SolicitarDevolucaoRequest request = new SolicitarDevolucaoRequest
                            {
                                Valor = pixPayment.Valor
                            };

                            await gerenciaNetService.SolicitarDevolucaoAsync(pixPayment.EndToEndId, chargeId, request);

                            logger.LogInformation("The refund for Pix authentication with ChargeId " + chargeId + " was requested");
                        }
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "Error refunding the Pix Payment with EndToEndId " + pixPayment.EndToEndId + " and ChargeId " + chargeId);
                    }

                }
            }
        }
        #endregion
    }
}
