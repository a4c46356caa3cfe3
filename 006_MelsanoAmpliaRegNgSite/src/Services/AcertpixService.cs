/*
 * Handles an Acertpix analysis delivered by webhook. The analysis processor turns the analysis
 * into a document validation. The order linked to that validation is then reloaded, the order
 * service is told that a resource finished, and the order is saved. Any notifications it returns
 * are handed to the job scheduler only after the save.
 */
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Acertpix;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Melsano.Spa.Engine.Services;
using System;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services;

public class AcertpixService
{
    private OrderService
        orderService;

    private OrderRepository
        orderRepository;

    private AcertpixAnalysisProcessor
        acertpixAnalysisProcessor;

    private IJobScheduler
        jobScheduler;

    public AcertpixService(OrderService orderService,
        OrderRepository orderRepository,
        AcertpixAnalysisProcessor acertPixAnalysisProcessor,
        IJobScheduler jobScheduler)
	{
        this.orderService = orderService;
        this.orderRepository = orderRepository;
        this.acertpixAnalysisProcessor = acertPixAnalysisProcessor;
        this.jobScheduler = jobScheduler;
    }

    public async Task ProcessWebhookAsync(AnaliseResponse analysis, AcertpixServiceTypes product)
    {
        var documentValidation = await acertpixAnalysisProcessor.ProcessAnalysisAsync(analysis, product);

        if (documentValidation is null)
        {
            // When the processor returns null, the method ends here, so no order is loaded or
            // saved and nothing is queued.
            return;
        }

        var order = await orderRepository.RequiredSelectByIdAsync(documentValidation.Order.Id);

        // Either notification can come back null; the null-conditional calls below simply skip a
        // missing one.
        var (holderNotification, agentNotification) = await orderService.OnResourceCompletedAsync(order);
            
        await orderService.UpdateAndSaveOrderAsync(order);

        // Queuing happens after UpdateAndSaveOrderAsync completes, so if the save throws, neither
        // notification is scheduled.
        holderNotification?.Enqueue(jobScheduler);
        agentNotification?.Enqueue(jobScheduler);
    }
}
