/*
 * Records a self-match level for pending subject face images of the subscriptions listed in
 * configuration, as a background job with a time budget. runAsync parses the subscription list,
 * sets each subscription on the shared request context, and keeps fetching that subscription's
 * next pending image until none are left or the deadline passes. processAsync runs the image
 * quality check first and, when it fails, matches the image against itself with the low-quality
 * 2D-2D match instead. It saves each image's result before the next image is fetched.
 */
using Hangfire;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Jobs;

public class BioSubjectImageQualityCheckJob : BaseJob
{
    private readonly ILogger<BioSubjectImageQualityCheckJob> logger;
    private readonly ITimeProvider timeProvider;
    private readonly IOptions<BioConfig> bioConfig;
    private readonly FortFaceRepository fortFaceRepository;
    private readonly BioSubjectsRepository bioSubjectsRepository;
    private readonly SubscriptionCache subscriptionCache;
    private readonly AppDbContext dbContext;
    private readonly RequestContext requestContext;
    private readonly FaceTecService faceTecService;
    private readonly FaceTecFaceMatchingService faceTecFaceMatchingService;

    /// <summary>
    /// Margin kept in reserve before executionLimit; no new image is started within this margin.
    /// </summary>
    readonly TimeSpan executionLimitSafeBuffer;
    /// <summary>
    /// Total time budget of one run; 170 seconds stays below the 179-second timeout on RunAsync.
    /// </summary>
    readonly TimeSpan executionLimit;

    public BioSubjectImageQualityCheckJob(
        ILogger<BioSubjectImageQualityCheckJob> logger,
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        ITimeProvider timeProvider,
        IOptions<BioConfig> bioConfig,
        FortFaceRepository fortFaceRepository,
        BioSubjectsRepository bioSubjectsRepository,
        SubscriptionCache subscriptionCache,
        AppDbContext dbContext,
        RequestContext requestContext,
        FaceTecService faceTecService,
        FaceTecFaceMatchingService faceTecFaceMatchingService
    ) : base(loggerFactory, executionLocator)
    {
        this.logger = logger;
        this.timeProvider = timeProvider;
        this.bioConfig = bioConfig;
        this.fortFaceRepository = fortFaceRepository;
        this.bioSubjectsRepository = bioSubjectsRepository;
        this.subscriptionCache = subscriptionCache;
        this.dbContext = dbContext;
        this.requestContext = requestContext;
        this.faceTecService = faceTecService;
        this.faceTecFaceMatchingService = faceTecFaceMatchingService;

        // safety limit to try finishing everything before the barrier of timeout+1
        this.executionLimitSafeBuffer = TimeSpan.FromSeconds(10);
        this.executionLimit = TimeSpan.FromSeconds(170);
    }

    [CustomDisableConcurrentExecution(timeoutInSeconds: 179)]
    public Task RunAsync(IJobCancellationToken jct) =>
        RunAsync(
            loggingScopeId: null,
            jct,
            ct => this.runAsync(ct),
            unhandledExceptionSwallowed: false
        );

    private async Task runAsync(CancellationToken jobCt)
    {
        using var innerCt = CancellationTokenSource.CreateLinkedTokenSource(jobCt, new CancellationTokenSource(this.executionLimit).Token);

        // Start time plus 170 − 10 = 160 seconds; the loop checks this only before each image, so
        // an image started at 159 seconds can still run past it.
        DateTimeOffset safeExecutionLimit = this.timeProvider.Now.Add(this.executionLimit - this.executionLimitSafeBuffer);

        // The setting is a comma-separated list of GUIDs; Guid.Parse throws on any entry that is
        // not one, including the empty entry a trailing comma leaves, before any subscription is
        // processed.
        var targetSubscriptions = this.bioConfig.Value.BioSubjectImageQualityCheckJobSubscriptions
            .Split(",") // split subscriptions by comma
            .ToList()
            .ConvertAll(s => Guid.Parse(s)); // convert to Guid;

        foreach (var subId in targetSubscriptions)
        {
            Subscription subscription = await this.subscriptionCache.GetAsync(subId);
            // The override is set before any repository or service call for this subscription, so
            // those calls run under it.
            this.requestContext.OverrideRequestSubscription(subscription.Id);

            // All subscriptions share one deadline: if it passes during the first, the later ones
            // are still loaded but none of their images are processed.
            while (this.timeProvider.Now < safeExecutionLimit)
            {
                BioSubjectFaceImage? bsfi = await this.fortFaceRepository.GetNextPendingFaceQualityCheckAsync(subId);
                // When no pending image is left, this subscription is done and the loop moves on
                // to the next one.
                if (bsfi is null)
                {
                    this.logger.LogInformation("Processed Subscription {SubscriptionId}", subscription.Id);
                    break;
                }

                await this.processAsync(bsfi);
            }
        }
    }

    private async Task processAsync(BioSubjectFaceImage bsfi)
    {
        this.logger.LogInformation("Processing FaceImage {BioSubjectFaceImageId}", bsfi.Id);

        BlobModel image = await this.bioSubjectsRepository.GetFaceImageAsync(bsfi);

        // On success only SelfMatchLevel is stored; the low-quality path below runs only when this
        // check does not succeed.
        var imgqRes = await this.faceTecService.CheckImageQualityAsync(image, minSelfMatchLevel: 1);
        if (imgqRes.Success)
        {
            bsfi.SelfMatchLevel = imgqRes.SelfMatchLevel;
        }
        else
        {
            // Both images carry the same content, so the resulting level measures the image
            // against itself.
            var matchReq = new FaceTecMatch2d2dRequest
            {
                Image0 = image.Content,
                Image1 = image.Content,
                MinMatchLevel = 1
            };
            var match = await this.faceTecFaceMatchingService.ProcessMatch2d2dLowQualityAsync(matchReq);
            // An unprocessed match throws and ends the run; images handled before it keep their
            // results because each one is saved separately.
            if (!match.WasProcessed) throw new InvalidOperationException();
            bsfi.LowQualitySelfMatchLevel = match.MatchLevel;
        }

        // Saving per image lets progress survive a later failure or the deadline.
        await this.dbContext.SaveChangesAsync();
    }
}
