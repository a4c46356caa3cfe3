/*
 * Wraps the FaceTec client and records liveness results against orders. Liveness3dAsync validates
 * videoconference orders first and forwards the scan to FaceTec. It then updates the order's
 * liveness fields, stores the audit image as a blob and, when supported, rebuilds a ZIP trail of
 * per-attempt PDFs, records an event and saves. Only after saving does it delete the superseded
 * trail blob. The trail is never changed in place: each write goes to a blob under a new id, so
 * the old archive survives until the save commits. CancelLiveness3dAsync clears the
 * videoconference step and stores the client's error code, but only for the order's active
 * videoconference.
 */
using Melsano.Spa.Engine.Services;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.FaceTec;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.Commons.BlobStorage;
using Melsano.FaceTec.Api.Configuration;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.SessionToken;
using FaceTecSessionTokenResponse = Melsano.FaceTec.Api.SessionToken.FaceTecSessionTokenResponse;
using Melsano.FaceTec.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.AmpliaRegNg.Site.Services;

public class FaceTecService
{
    private readonly IFaceTecClient faceTecClient;
    private readonly BlobStorage blobStorage;
    private readonly AppDbContext dbContext;
    private readonly EntitiesRepository entitiesRepository;
    private readonly RequestContext requestContext;
    private readonly IDocumentGenerator documentGenerator;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<AppGeneralConfig> appConfig;
    private readonly FileNamesProvider fileNames;
    private readonly OrderService orderService;
    private readonly ApiSessionProvider apiSessionProvider;
    private readonly ITempFileProvider tempFileProvider;
    private readonly ILogger<FaceTecService> logger;

    public FaceTecService(
        IFaceTecClient faceTecClient,
        BlobStorage blobStorage,
        AppDbContext dbContext,
        EntitiesRepository entitiesRepository,
        RequestContext requestContext,
        IDocumentGenerator documentGenerator,
        IOptions<GeneralConfig> generalConfig,
        IOptions<AppGeneralConfig> appConfig,
        FileNamesProvider fileNames,
        OrderService orderService,
        ApiSessionProvider apiSessionProvider,
        ITempFileProvider tempFileProvider,
        ILogger<FaceTecService> logger)
    {
        this.faceTecClient = faceTecClient;
        this.blobStorage = blobStorage;
        this.dbContext = dbContext;
        this.entitiesRepository = entitiesRepository;
        this.requestContext = requestContext;
        this.documentGenerator = documentGenerator;
        this.generalConfig = generalConfig;
        this.appConfig = appConfig;
        this.fileNames = fileNames;
        this.orderService = orderService;
        this.apiSessionProvider = apiSessionProvider;
        this.tempFileProvider = tempFileProvider;
        this.logger = logger;
    }

    public Task<FaceTecConfigModel> GetConfigAsync() => faceTecClient.GetConfigAsync();
    public Task<FaceTecSessionTokenResponse> SessionTokenAsync(FaceTecApiHeaders headers) => faceTecClient.SessionTokenAsync(headers);

    public async Task<PublicFaceTecLiveness3dResponse> Liveness3dAsync(Order order, FaceTecLiveness3dRequest request, FaceTecApiHeaders headers)
    {
        if (order.IssueType == IssueTypes.Videoconference)
        {
            orderService.ValidateVideoconferenceLiveness(order, true);
        }

        var response = await faceTecClient.Liveness3dAsync(request, headers);

        // Incremented before the trail is built, so the PDF and its entry name use the new attempt
        // number; for example, a third attempt raises the count from 2 to 3 and the entry is named
        // with 3.
        order.LivenessCount++;
        // An invalid base64 string throws here, after the FaceTec call but before anything in this
        // method is saved.
        var image = Convert.FromBase64String(request.AuditTrailImage);
        // Save ref of previous trail id
        var oldLivenessTrailId = order.LivenessTrailStorageId;

        // The trail helper replaces LivenessTrailStorageId, which is why the previous id is
        // captured first; when trails are unsupported the id stays unchanged.
        if (documentGenerator.LivenessTrailSupported)
        {
            await addOrAppendLivenessTrailAsync(order, image, response.SessionId, response.AttemptId, response);
        }
        // These fields are reset on every attempt, whether it succeeds or fails, so an earlier
        // bypass or error code never outlives a new test.
        order.LivenessLastAttemptId = response.AttemptId;
        order.LivenessSucceeded = response.Success;
        order.LivenessBypassed = false;
        order.LivenessLastErrorCode = null;
        // The videoconference step is cleared only on success, so a failed attempt leaves the
        // pending step in place.
        if (response.Success && order.IssueType == IssueTypes.Videoconference)
        {
            order.ActiveVideoConference.ActionStep = null;
        }

        // A fresh blob id per attempt means earlier images are never overwritten.
        var data = new EventData
        {
            LivenessSuccess = response.Success,
            LivenessAttemptId = order.LivenessLastAttemptId,
            LivenessImageBlobId = Guid.NewGuid()
        };
        await blobStorage.PutAsync(BlobStorageFolders.LivenessImages, data.LivenessImageBlobId.Value, image);
        order.LivenessLastImageStorageId = data.LivenessImageBlobId;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderLivenessTest, order, data: data);

        // One save commits the order fields, the event and the new trail id together.
        await dbContext.SaveChangesAsync();

        // Silently try to delete the previous liveness trail file
        if (oldLivenessTrailId.HasValue && oldLivenessTrailId != order.LivenessTrailStorageId)
        {
            // Skipped when no new trail was written, because the ids are then equal; a failed
            // delete is only logged and does not fail the request.
            try { await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.LivenessTrail, oldLivenessTrailId.Value); }
            catch (Exception err) { logger.LogWarning(err, "Failed to delete previous liveness trail file"); }
        }

        // The new State is built from the order id and FaceTec's latest session state, and only
        // the second tuple item is returned to the client for its next public call.
        return new PublicFaceTecLiveness3dResponse(response)
        {
            State = apiSessionProvider.CreateFaceTecLiveness3dSession(order.Id, response.SessionState).Item2
        };
    }

    public async Task CancelLiveness3dAsync(VideoConference videoconference, VideoconferenceLiveness3dCancellationRequest request)
    {
        // Validate that we've got the right request
        if (!videoconference.Order.ActiveVideoConferenceId.HasValue ||
            videoconference.Order.ActiveVideoConferenceId.Value != videoconference.Id)
        {
            // A request for a videoconference that is not the order's active one returns without
            // saving anything, so stale cancellations are ignored.
            return;
        }

        videoconference.ActionStep = null;
        // Stored as sent, including null.
        videoconference.Order.LivenessLastErrorCode = request.ErrorCode;

        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Renders this attempt's PDF into a temp file, then stores a ZIP under a new blob id. For the
    /// first attempt the ZIP is created holding this single entry. Later attempts copy the existing
    /// ZIP and add the new entry. The caller persists the new id.
    /// </summary>
    private async Task addOrAppendLivenessTrailAsync(Order order, byte[] image, Guid? sessionId, Guid? attemptId, FaceTecLiveness3dResponse response)
    {
        // Sets the default culture while the PDF is generated; it is restored when the context is
        // disposed at the end of the method.
        using var context = generalConfig.Value.GetDefaultCultureInfo().CreateContext();

        using var trailTempFile = tempFileProvider.Create();
        documentGenerator.GenerateLivenessTrail(
            response, order.LivenessCount, image,
            sessionId.HasValue ? sessionId.Value.ToString() : "",
            attemptId.HasValue ? attemptId.Value.ToString() : "",
            trailTempFile.Stream);
        // Without rewinding, the later copy would start at the end of the stream and write an
        // empty entry.
        trailTempFile.Rewind();

        // The configured name is used as a format pattern, with the attempt count substituted for
        // {0}.
        var newEntryName = string.Format(fileNames.Value.LivenessAttemptNumber + ".pdf", order.LivenessCount);

        // If this is the first liveness trail of the order, create a new zip file
        if (!order.LivenessTrailStorageId.HasValue)
        {
            order.LivenessTrailStorageId = Guid.NewGuid();
            using var outStream = await blobStorage.OpenWriteAsync(BlobStorageFolders.LivenessTrail, order.LivenessTrailStorageId.Value);
            // Declared after outStream, so the archive is disposed first and writes its central
            // directory while the blob stream is still open; leaveOpen stops it from closing that
            // stream itself.
            using var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true);
            var entry = archive.CreateEntry(newEntryName, appConfig.Value.ZipCompressionLevel);

            using var entryStream = entry.Open();
            // Save PDF to ZIP file
            await trailTempFile.Stream.CopyToAsync(entryStream);
            //No need to call SaveChanges since the document, event and liveness trail ref are commited in one transaction
        }
        else
        {
            // If this is an appendix, open the existing ZIP file and add the new entry to it
            using var zipTempFile = tempFileProvider.Create();

            // The existing archive is downloaded to a temp file because ZipArchive's Update mode
            // needs a readable, writable and seekable stream.
            using (var entryStream = await blobStorage.OpenReadAsync(BlobStorageFolders.LivenessTrail, order.LivenessTrailStorageId.Value))
                await entryStream.CopyToAsync(zipTempFile.Stream);

            zipTempFile.Rewind();

            // The block disposes the archive, writing the updated directory, before the rewind and
            // upload; leaveOpen keeps the temp stream usable afterwards.
            using (var archive = new ZipArchive(zipTempFile.Stream, ZipArchiveMode.Update, true))
            {
                var entry = archive.CreateEntry(newEntryName, appConfig.Value.ZipCompressionLevel);

                using var entryStream = entry.Open();
                // Save PDF to ZIP file
                await trailTempFile.Stream.CopyToAsync(entryStream);
            }
            zipTempFile.Rewind();

            // A new id is used instead of overwriting the old blob, so the previous archive stays
            // intact until Liveness3dAsync deletes it after saving.
            order.LivenessTrailStorageId = Guid.NewGuid();
            await blobStorage.PutAsync(BlobStorageFolders.LivenessTrail, order.LivenessTrailStorageId.Value, zipTempFile.Stream);
        }
    }
}
