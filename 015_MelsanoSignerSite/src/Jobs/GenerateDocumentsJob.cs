/*
 * Hangfire job that hands a document generation request and its generation id to
 * DocumentService.GenerateDocumentsAsync. It runs inside BaseJob.RunAsync under a fixed label.
 */
using Hangfire;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class GenerateDocumentsJob : BaseJob, IGenerateDocumentsJob
{
    private readonly DocumentService documentService;

    public GenerateDocumentsJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        DocumentService documentService
    )
        : base(loggerFactory, executionLocator)
    {
        this.documentService = documentService;
    }

    public async Task RunAsync(GenerateDocumentsRequest request, Guid documentGenerationId, IJobCancellationToken jct)
    {
        // The wrapper supplies a CancellationToken to runAsync. GenerateDocumentsAsync is called
        // with only the request and the id.
        await base.RunAsync("GenerateDocumentsJob", jct, ct => runAsync(request, documentGenerationId, ct), true);
    }

    private async Task runAsync(GenerateDocumentsRequest request, Guid documentGenerationId, CancellationToken ct)
    {
        await documentService.GenerateDocumentsAsync(request, documentGenerationId);
    }
}
