/*
 * Runs PEP checks in two ways: by importing an agent-uploaded CSV list, and by checking order
 * holders. An uploaded CSV is moved into the Pep blob folder under a new id and recorded as a
 * pending import with an audit event. A background job is enqueued only after that save. Imports
 * can be listed, and their CSV can be read back by import id. A holder's PEP status comes from the
 * Portal da Transparência API when it is configured; otherwise, or when that call fails, it comes
 * from the imported list in the database. Both order checks return false while EnablePep is off.
 */
using System.Linq.Expressions;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Pep;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services.PortalTransparencia;
using RT.Comb;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Services;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class PepService
    {
        private readonly PepRepository pepRepository;
        private readonly EntitiesRepository entitiesRepository;
        private readonly BlobStorage blobStorage;
        private readonly RequestContext requestContext;
        private readonly ICombProvider combProvider;
        private readonly ITimeProvider timeProvider;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly AppDbContext dbContext;
        private readonly IJobScheduler jobScheduler;
        private readonly PortalTransparenciaService portalTransparenciaService;
        private readonly IOptions<PortalTransparenciaConfig> portalTransparenciaConfig;
        private readonly ILogger<PepService> logger;

        public PepService(
            PepRepository pepRepository,
            EntitiesRepository entitiesRepository, 
            BlobStorage blobStorage,
            RequestContext requestContext,
            ICombProvider combProvider,
            ITimeProvider timeProvider,
            IOptions<AppGeneralConfig> appGeneralConfig,
            AppDbContext dbContext,
            IJobScheduler jobScheduler, 
            PortalTransparenciaService portalTransparenciaService,
            IOptions<PortalTransparenciaConfig> portalTransparenciaConfig,
            ILogger<PepService> logger)
        {
            this.pepRepository = pepRepository;
            this.entitiesRepository = entitiesRepository;
            this.blobStorage = blobStorage;
            this.requestContext = requestContext;
            this.combProvider = combProvider;
            this.timeProvider = timeProvider;
            this.appGeneralConfig = appGeneralConfig;
            this.dbContext = dbContext;
            this.jobScheduler = jobScheduler;
            this.portalTransparenciaService = portalTransparenciaService;
            this.portalTransparenciaConfig = portalTransparenciaConfig;
            this.logger = logger;
        }

        public async Task ImportAsync(Guid fileId)
        {
            if (!appGeneralConfig.Value.EnablePep)
            {
                throw new ApiException(ErrorCodes.PepNotEnabled, "PEP import is disabled");
            }

            // A fresh comb id becomes the permanent blob name in the Pep folder, distinct from the
            // upload's fileId. The same id is stored as FileId, which DownloadCsvAsync uses to
            // open the file again.
            var permanentCsvFileId = combProvider.Create();
            await blobStorage.MoveAsync(BlobStorageFolders.Uploads, fileId.ToString(), BlobStorageFolders.Pep, permanentCsvFileId.ToString());

            var pepImport = new PepImport
            {
                Id = combProvider.Create(),
                FileId = permanentCsvFileId,
                AgentId = requestContext.Agent.Id,
                Date = timeProvider.Now,
                Status = PepImportStatus.Pending
            };
            // The import row and its event are saved in one SaveChangesAsync before the job is
            // enqueued, because the job receives only the id and must be able to load the row when
            // it starts.
            dbContext.Add(pepImport);
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.PepImport, pepImport);

            await dbContext.SaveChangesAsync();

            jobScheduler.Enqueue<IPepImportJob>(j => j.RunAsync(pepImport.Id, JobCancellationToken.Null));
        }

        public async Task<PaginatedSearchResponse<PepImportSummary>> ListImportsAsync(PaginatedSearchParams searchParams)
        {
            return await pepRepository.ListImportsPaginatedAsync(searchParams);
        }

        public async Task<(Stream Stream, string FileName, string ContentType)> DownloadCsvAsync(Guid importId)
        {
            var pepImport = await pepRepository.SelectRequiredImportByIdAsync(importId);
            var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Pep, pepImport.FileId.ToString());
            // The download name comes from the import's Date rather than the uploaded name, so two
            // imports on the same day get the same file name.
            return (stream, $"pep-import-{pepImport.Date:yyyy-MM-dd}.csv", "text/csv");
        }

        public async Task<ListPepNamesByCpfResponse> ListNamesByCpfAsync(ListPepNamesByCpfRequest request)
        {
            // Names are sorted by their default ordering before being returned.
            var names = await pepRepository.ListNamesByCpfAsync(request.Cpf);
            return new ListPepNamesByCpfResponse
            {
                Names = names.Order().ToList()
            };
        }

        public async Task<bool> IsHolderPepAsync(BrazilOrder order)
        {
            // The && short-circuits, so with EnablePep off no portal or database query runs.
            // Unlike QueryAndSaveHolderPepAsync, nothing is recorded here.
            return appGeneralConfig.Value.EnablePep && (await queryHolderPepAsync(order)).IsPep;
        }

        public async Task<bool> QueryAndSaveHolderPepAsync(Order order)
        {
            // Orders that are not BrazilOrder, or a disabled feature, yield false with no query
            // and no event.
            if (order is not BrazilOrder brazilOrder || !appGeneralConfig.Value.EnablePep)
            {
                return false;
            }

            var (isPep, description) = await queryHolderPepAsync(brazilOrder);

            // The event has no agent and carries the match description, such as "Nenhum batimento
            // na lista importada". It is saved whether or not a match was found.
            entitiesRepository.AddEvent(null, EventTypes.PknSearch, order, description);
            await dbContext.SaveChangesAsync();

            return isPep;
        }

        /// <summary>
        /// Queries the Portal da Transparência PEPs API when it is configured, falling back to
        /// the PEP list imported in the database when the query is disabled or fails.
        /// </summary>
        private async Task<(bool IsPep, string Description)> queryHolderPepAsync(BrazilOrder order)
        {
            var cpf = order.TypedHolder.Cpf;
            // Stays empty unless the portal call fails, so the database result gets a failure
            // suffix only in that case.
            var portalTransparenciaFailure = "";

            // The portal is queried only when the query is configured and the CPF is non-empty. An
            // empty CPF goes straight to the database lookup.
            if (portalTransparenciaConfig.Value.IsPepQueryConfigured() && !string.IsNullOrEmpty(cpf))
            {
                try
                {
                    var portalPeps = await portalTransparenciaService.ListPepsByCpfAsync(cpf);
                    // Any returned entry counts as a match. When the portal answers, the imported
                    // list is not consulted, whatever the answer.
                    var isPep = portalPeps.Count > 0;
                    return (isPep, describeMatch(isPep, "no Portal da Transparência"));
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or Newtonsoft.Json.JsonException)
                {
                    // Only HTTP, timeout/cancellation and Newtonsoft JSON errors trigger the
                    // fallback; any other exception propagates to the caller.
                    logger.LogError(EventIds.PortalTransparenciaPepQueryFailed, ex,
                        "PEP query on Portal da Transparência failed for order {OrderNumber}, falling back to the imported PEP list",
                        order.Number);

                    // For example, a 503 response gives " (falha na consulta ao Portal da
                    // Transparência: HTTP 503)", which is appended to the imported-list
                    // description.
                    portalTransparenciaFailure = " (falha na consulta ao Portal da Transparência: " + describePortalTransparenciaFailure(ex) + ")";
                }
            }
            else if (portalTransparenciaConfig.Value.PepQueryEnabled && string.IsNullOrEmpty(portalTransparenciaConfig.Value.ApiKey))
            {
                // Reached when IsPepQueryConfigured is false, PepQueryEnabled is set and ApiKey is
                // empty. The warning is logged on every such check.
                logger.LogWarning(EventIds.PortalTransparenciaNotConfigured,
                    "PEP query on Portal da Transparência is enabled but no API key is configured, using only the imported PEP list");
            }

            // The fallback passes both CPF and full name to the repository; how they are matched
            // is decided there.
            var isHolderPep = await pepRepository.ExistsAsync(cpf, order.TypedHolder.FullName);
            return (isHolderPep, describeMatch(isHolderPep, "na lista importada") + portalTransparenciaFailure);
        }

        private static string describeMatch(bool isPep, string source)
        {
            // For example, (true, "no Portal da Transparência") gives "Batimento no Portal da
            // Transparência".
            return (isPep ? "Batimento" : "Nenhum batimento") + " " + source;
        }

        private static string describePortalTransparenciaFailure(Exception ex)
        {
            // Arm order matters. An HttpRequestException with a status such as 404 gives "HTTP
            // 404"; one without a status gives "erro de conexão". The JSON exception falls through
            // to the default arm.
            return ex switch
            {
                TaskCanceledException => "tempo esgotado",
                HttpRequestException httpEx when httpEx.StatusCode != null => "HTTP " + (int)httpEx.StatusCode,
                HttpRequestException => "erro de conexão",
                _ => "resposta inválida"
            };
        }
    }
}
