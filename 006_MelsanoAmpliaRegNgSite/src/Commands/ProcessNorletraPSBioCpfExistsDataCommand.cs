/*
 * Enqueues one background job that processes CPF-exists data for Brazil orders that have no
 * NorletraPSBioCpfExistsDataBlobId. It runs only when biometric collection is NorletraPSBio.
 * Pending orders are counted first, and nothing is enqueued when the count is zero. The count is
 * only printed and is not passed to the job.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.Spa.Engine.Commands;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("process-norletra-ps-bio-cpf-exists-data", "Process NorletraPSBio CPF exists data for orders without NorletraPSBioCpfExistsDataBlobId")]
public class ProcessNorletraPSBioCpfExistsDataCommand : ICommand
{
    private readonly AppDbContext dbContext;
    private readonly IOptions<OrderConfig> orderConfig;
    private readonly IBackgroundJobClient backgroundJobClient;

    public ProcessNorletraPSBioCpfExistsDataCommand(AppDbContext dbContext, IOptions<OrderConfig> orderConfig,
        IBackgroundJobClient backgroundJobClient)
    {
        this.dbContext = dbContext;
        this.orderConfig = orderConfig;
        this.backgroundJobClient = backgroundJobClient;
    }

    public async Task RunAsync(List<string> args)
    {
        // Runs only when biometric collection is NorletraPSBio. Otherwise it returns without enqueuing
        // anything.
        if (orderConfig.Value.BiometricCollectionType != BiometricCollectionTypes.NorletraPSBio)
        {
            Console.WriteLine("BiometricCollectionType is not set to NorletraPSBio. Exiting.");
            return;
        }

        // The optional first argument replaces the default of 50. A non-numeric value is ignored
        // without any message, and any integer is accepted, including zero or a negative one.
        int batchSize = 50;
        if (args.Count > 0 && int.TryParse(args[0], out int n))
        {
            batchSize = n;
        }

        int totalOrders = await dbContext.BrazilOrders
            .Where(o => o.NorletraPSBioCpfExistsDataBlobId == null)
            .CountAsync();

        Console.WriteLine($"Found {totalOrders} orders without NorletraPSBioCpfExistsDataBlobId");

        if (totalOrders == 0)
        {
            Console.WriteLine("No orders to process.");
            return;
        }

        // Hangfire stores batchSize with the job when it is enqueued and supplies a real
        // cancellation token in place of JobCancellationToken.Null when the job runs.
        backgroundJobClient.Enqueue<NorletraPSBioCpfExistsDataJob>(
            j => j.RunAsync(batchSize, JobCancellationToken.Null));

        Console.WriteLine($"Enqueued job to process {totalOrders} orders in batches of {batchSize}");
    }
}
