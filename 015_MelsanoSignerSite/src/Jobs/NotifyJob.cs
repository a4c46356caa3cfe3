/*
 * Sends queued notifications by email, SMS, push or WhatsApp as Hangfire background jobs, records
 * each provider attempt, and runs a batched Terms of Use announcement. Each public Run method
 * hands a label, the Hangfire token and a work delegate to the base job class; the work methods
 * load a Notification, dispatch on its recipient type, then update its status, retry count and
 * error text. Every path shares one tracked AppDbContext, so status changes, staged attempts and
 * new notifications persist only at a SaveChangesAsync call. The Terms of Use flow runs in order:
 * one job writes user IDs into numbered blob files, then a chain of jobs reads one file each,
 * sends its notifications in groups of 100, schedules the next index and deletes the file. When a
 * newer terms version appears, the chain deletes the remaining files and stops.
 */
using System.Linq.Expressions;
using System.Net.Mail;
using System.Text;
using Hangfire;
using Hangfire.Server;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Commons.Whatsapp;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.NotificationSenders.Email;
using Melsano.Signer.Site.Services.NotificationSenders.Sms;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Document = Melsano.Signer.Site.Entities.Document;
using IWhatsappSender = Melsano.Signer.Site.Services.IWhatsappSender;

namespace Melsano.Signer.Site.Jobs;

public class NotifyJob : BaseJob, INotifyJob
{
    /// <summary>
    /// Shared unit of work for every path; senders change tracked entities, and the callers decide
    /// when SaveChangesAsync runs.
    /// </summary>
    private readonly AppDbContext dbContext;
    private readonly NotificationRepository notificationRepository;
    private readonly InvoiceRepository invoiceRepository;
    private readonly NotificationService notificationService;
    private readonly BusinessService business;
    private readonly IEmailNotificationSender mailSender;
    private readonly ISmsNotificationSender smsSender;
    private readonly BlobStorage blobStorage;
    private readonly UserService userService;
    private readonly AppGeneralConfig appGeneralConfig;
    private readonly DocumentDownloadConfig documentDownloadConfig;
    private readonly GeneralConfig generalConfig;
    private readonly DocumentRepository documentRepository;
    private readonly IPrinterFriendlyHelper printerFriendlyHelper;
    private readonly DocumentService documentService;
    /// <summary>
    /// Kept as IOptions and read through Value at each send, unlike most other configs, which are
    /// unwrapped once in the constructor.
    /// </summary>
    private readonly IOptions<EmailConfig> emailConfig;
    private readonly IPushNotificationSender pushNotificationSender;
    private readonly MailFormatter mailFormatter;
    private readonly IWhatsappSender whatsappSender;
    private readonly WhatsappMessageSerializer whatsappMessageSerializer;
    private readonly IOptions<AppEmailConfig> appEmailConfig;
    private readonly UnsubscribeService unsubscribeService;
    private readonly BlockedRecipientService blockedRecipientService;
    private readonly EmailTrackingService emailTrackingService;
    private readonly AttachmentService attachmentService;
    private readonly AttachmentRepository attachmentRepository;
    private readonly IJobScheduler jobScheduler;
    private readonly ILogger<NotifyJob> logger;
    private readonly TermsOfUseConfig termsOfUseConfig;
    private readonly NotificationAttemptRepository notificationAttemptRepository;
    private readonly PrinterFriendlyConfig printerFriendlyConfig;

    /// <summary>
    /// Blob name for one Terms of Use batch; {0} is the terms version ID and {1} the zero-based
    /// file index, so version 7, index 2 gives "terms-v7/batch-2.text". Creation, processing and
    /// cleanup all build names from this pattern, so the index sequence has to stay contiguous for
    /// the chain to find each file.
    /// </summary>
    private const string BatchFileNamePattern = "terms-v{0}/batch-{1}.text";

    public NotifyJob(
        AppDbContext dbContext,
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        NotificationRepository notificationRepository,
        InvoiceRepository invoiceRepository,
        NotificationService notificationService,
        BusinessService business,
        IEmailNotificationSender mailSender,
        ISmsNotificationSender smsSender,
        IOptions<GeneralConfig> generalConfig,
        IOptions<AppGeneralConfig> appGeneralConfig,
        BlobStorage blobStorage,
        UserService userService,
        DocumentRepository documentRepository,
        IPrinterFriendlyHelper printerFriendlyHelper,
        DocumentService documentService,
        IOptions<EmailConfig> emailConfig,
        IPushNotificationSender pushNotificationSender,
        MailFormatter mailFormatter,
        IWhatsappSender whatsappSender,
        WhatsappMessageSerializer whatsappMessageSerializer,
        IOptions<AppEmailConfig> appEmailConfig,
        UnsubscribeService unsubscribeService,
        BlockedRecipientService blockedRecipientService,
        EmailTrackingService emailTrackingService,
        AttachmentService attachmentService,
        AttachmentRepository attachmentRepository,
        IJobScheduler jobScheduler,
        ILogger<NotifyJob> logger,
        IOptions<TermsOfUseConfig> termsOfUseConfig,
        NotificationAttemptRepository notificationAttemptRepository,
        IOptions<PrinterFriendlyConfig> printerFriendlyConfig,
        IOptions<DocumentDownloadConfig> documentDownloadConfig
    ) : base(loggerFactory, executionLocator)
    {
        this.dbContext = dbContext;
        this.notificationRepository = notificationRepository;
        this.invoiceRepository = invoiceRepository;
        this.notificationService = notificationService;
        this.business = business;
        this.mailSender = mailSender;
        this.smsSender = smsSender;
        this.blobStorage = blobStorage;
        this.userService = userService;
        // Unwrapped here once, so the job reads the option values bound when it was constructed.
        this.appGeneralConfig = appGeneralConfig.Value;
        this.documentDownloadConfig = documentDownloadConfig.Value;
        this.generalConfig = generalConfig.Value;
        this.documentRepository = documentRepository;
        this.printerFriendlyHelper = printerFriendlyHelper;
        this.documentService = documentService;
        this.emailConfig = emailConfig;
        this.pushNotificationSender = pushNotificationSender;
        this.mailFormatter = mailFormatter;
        this.whatsappSender = whatsappSender;
        this.whatsappMessageSerializer = whatsappMessageSerializer;
        this.appEmailConfig = appEmailConfig;
        this.unsubscribeService = unsubscribeService;
        this.blockedRecipientService = blockedRecipientService;
        this.emailTrackingService = emailTrackingService;
        this.attachmentService = attachmentService;
        this.attachmentRepository = attachmentRepository;
        this.jobScheduler = jobScheduler;
        this.logger = logger;
        this.termsOfUseConfig = termsOfUseConfig.Value;
        this.notificationAttemptRepository = notificationAttemptRepository;
        this.printerFriendlyConfig = printerFriendlyConfig.Value;
    }

    /// <summary>
    /// Passes a null PerformContext, so sendAsync cannot read the Hangfire "RetryCount" parameter
    /// and records a retry count of 1.
    /// </summary>
    public Task RunAsync(Guid notificationId, IJobCancellationToken jct) => RunAsync(notificationId, jct, null);

    /// <summary>
    /// The label is just the notification ID; the delegate receives the CancellationToken supplied
    /// by the base class.
    /// </summary>
    public async Task RunAsync(Guid notificationId, IJobCancellationToken jct, PerformContext context) =>
        await base.RunAsync(
            $"{notificationId}",
            jct,
            ct => sendAsync(
                notificationId,
                ct,
                context
            )
        );

    /// <summary>
    /// Entry point for the first stage of the Terms of Use announcement: writes the user ID batch
    /// files and enqueues processing of file 0.
    /// </summary>
    public async Task RunCreateTermsOfUseNotificationJobsAsync(int termsVersionId, IJobCancellationToken jct) =>
        await base.RunAsync(
            $"{termsVersionId}",
            jct,
            ct => createTermsOfUseNotificationJobsAsync(termsVersionId, ct)
        );

    public Task RunSendTermsOfUseNotificationJobsAsync(Guid userId, int termsVersionId, IJobCancellationToken jct) =>
        RunSendTermsOfUseNotificationJobsAsync(userId, termsVersionId, jct, null);

    /// <summary>
    /// Sends the Terms of Use notice to a single user rather than through the batch files.
    /// </summary>
    public async Task RunSendTermsOfUseNotificationJobsAsync(Guid userId, int termsVersionId, IJobCancellationToken jct, PerformContext context) =>
        await base.RunAsync(
            $"userId:{userId} termsVersionId:{termsVersionId}",
            jct,
            ct => sendTermsOfUseNotificationJobsAsync(userId, termsVersionId, ct, context)
        );

    /// <summary>
    /// One link in the batch chain; each run processes the file at fileIndexNumber and schedules
    /// the run for the next index.
    /// </summary>
    public async Task RunProcessTermsOfUseNotificationBatchAsync(int termsVersionId, int fileIndexNumber, IJobCancellationToken jct) =>
        await base.RunAsync(
            $"termsVersionId:{termsVersionId}",
            jct,
            ct => processTermsOfUseNotificationBatchAsync(termsVersionId, fileIndexNumber, ct)
        );

    /// <summary>
    /// Delegates entirely to UserService; the subscription name only appears in the label as
    /// organizationName.
    /// </summary>
    public async Task RunSendWelcomeEmailAsync(Guid userId, string subscriptionName, Guid? subscriptionId, IJobCancellationToken jct) =>
        await base.RunAsync(
            $"userId:{userId} organizationName:{subscriptionName}",
            jct,
            async ct =>
            {
                await userService.SendWelcomeEmailAsync(
                    userId,
                    subscriptionName,
                    subscriptionId
                );
            }
        );

    public Task RunForPendingFlowActionAsync(
        Guid notificationId,
        Guid flowActionId,
        Guid? ruleUserId,
        IJobCancellationToken jct
    ) => RunForPendingFlowActionAsync(notificationId, flowActionId, ruleUserId, jct, null);

    /// <summary>
    /// The rule user ID is optional; when absent, only the document and flow action states decide
    /// whether the notification is still needed.
    /// </summary>
    public async Task RunForPendingFlowActionAsync(
        Guid notificationId,
        Guid flowActionId,
        Guid? ruleUserId,
        IJobCancellationToken jct,
        PerformContext context
    ) => await base.RunAsync(
        $"notificationId: {notificationId} flowActionId: {flowActionId} ruleUserId: {ruleUserId}",
        jct,
        async ct => await sendForPendingFlowActionAsync(
            notificationId,
            flowActionId,
            ruleUserId,
            context,
            ct
        )
    );
    
    public Task RunSendAuthenticationCodeAsync(Guid notificationId, IJobCancellationToken jct) =>
        RunSendAuthenticationCodeAsync(notificationId, jct, null);

    public async Task RunSendAuthenticationCodeAsync(Guid notificationId, IJobCancellationToken jct, PerformContext context) =>
        await RunSendAuthenticationCodeAsync(notificationId, jct, context, false);
    
    /// <summary>
    /// isResend travels through sendAsync to the SMS and email senders, which receive it on each
    /// send call.
    /// </summary>
    public async Task RunSendAuthenticationCodeAsync(Guid notificationId, IJobCancellationToken jct, PerformContext context, bool isResend) =>
        await base.RunAsync(
            $"{notificationId}",
            jct,
            ct => sendAsync(
                notificationId,
                ct,
                context,
                isResend
            )
        );
    
    private async Task sendAsync(Guid notificationId, CancellationToken ct, PerformContext context, bool isResend = false)
    {
        // Loads the notification and saves after sending, because the four-argument sendAsync
        // overload always passes saveChanges as true.
        var notification = await notificationRepository.SelectByIdAsync(notificationId);
        
        await sendAsync(notification, ct, context, true, isResend);
    }

    /// <summary>
    /// Returns true and marks the notification NotSent_NotificationsDisabled only when it belongs
    /// to a document whose notifications are switched off; notifications without a DocumentId are
    /// never treated as disabled. saveChanges is false on the batch path, which saves once per
    /// group.
    /// </summary>
    private async Task<bool> checkAndHandleDisabledNotificationAsync(Notification notification, bool saveChanges, CancellationToken ct)
    {
        if (!notification.DocumentId.HasValue) return false;

        if (!await documentRepository.SelectIsDocumentNotificationsDisabledAsync(notification.DocumentId.Value))
            return false;

        notification.Status = NotificationStatus.NotSent_NotificationsDisabled;
        if (saveChanges)
        {
            await dbContext.SaveChangesAsync(ct);
        }
        return true;
    }

    /// <summary>
    /// Core send step shared by every path: returns the provider attempts so batch callers can
    /// stage them, and rethrows a send failure after recording it so Hangfire retries the job.
    /// </summary>
    private async Task<IReadOnlyList<ProviderAttemptData>> sendAsync(
        Notification notification,
        CancellationToken ct,
        PerformContext context,
        bool saveChanges = true,
        bool isResend = false
    )
    {
        // Anything not Pending (planned to send) has already been sent, failed, blocked or disabled, so a re-run job
        // does nothing and reports no attempts.
        if (notification.Status != NotificationStatus.Pending)
            return [];

        // Default result for the failure paths: not successful, no attempts.
        var sendResult = new SendResult(false, []);
        Exception? error = null;

        // Checked before dispatch, so a disabled document's notification produces no provider call
        // and no attempt rows.
        if (await checkAndHandleDisabledNotificationAsync(notification, saveChanges, ct))
            return [];

        try
        {
            sendResult = notification.RecipientType switch
            {
                RecipientType.Email => await sendEmailAsync(notification, isResend, ct),
                RecipientType.Sms => await sendSmsAsync(notification, isResend, ct),
                RecipientType.Push => await sendPushAsync(notification),
                RecipientType.Whatsapp => await sendWhatsappAsync(notification),
                _ => throw new NotSupportedException($"Unsupported type: {notification.RecipientType}"),
            };
        }
        catch (NotificationDeliveryException ex)
        {
            // Delivery failures carry the attempts made before the error; keeping them here lets
            // them be staged and saved even though the send failed.
            sendResult = new SendResult(false, ex.Attempts.ToList());
            // Stores the underlying cause when there is one, so LastSendError and the rethrown
            // exception describe the provider error rather than the wrapper.
            error = ex.InnerException ?? ex;
            logger.LogError(ex, "Error sending notification {NotificationId}", notification.Id);
        }
        catch (Exception ex)
        {
            error = ex;
            logger.LogError(ex, "Error sending notification {NotificationId}", notification.Id);
        }

        // Hangfire stores the retry number in the "RetryCount" job parameter; it is absent on the
        // first run, so the first run records 1 and the ninth retry records 10. Without a context
        // the value is always 1.
        notification.RetryCount = (context?.GetJobParameter<int?>("RetryCount") ?? 0) + 1;

        // A failure that leaves RetryCount below 10 keeps the status Pending, so the retried job
        // passes the Pending guard and sends again. Senders may set their own status before
        // returning unsuccessfully, such as NotSent_Blocked, and that status is kept.
        if (sendResult.Success)
        {
            notification.Status = NotificationStatus.SentToProvider;
            notification.SendDate = DateTimeOffset.Now;
        }
        else if (notification.RetryCount == 10)
        {
            // Reached only on the run whose recorded count equals exactly 10; the status then
            // leaves Pending, so any later run returns at the guard.
            notification.Status = NotificationStatus.SendError;
        }

        notification.StatusUpdateDate = DateTimeOffset.Now;
        if (error != null)
        {
            // Example: an InvalidOperationException wrapping a SocketException gives
            // "System.InvalidOperationException: msg (System.Net.Sockets.SocketException: inner
            // msg)".
            notification.LastSendError = $"{error.GetType()}: {error.Message}";
            if (error.InnerException != null)
                notification.LastSendError += $" ({error.InnerException.GetType()}: {error.InnerException.Message})";
        }

        if (saveChanges)
        {
            // Attempts are staged only when there are any; push and WhatsApp sends always return
            // an empty list and never reach this.
            if (sendResult.Attempts.Count > 0)
            {
                notificationAttemptRepository.Stage(notification.Id, sendResult.Attempts);
            }

            await dbContext.SaveChangesAsync(ct);
        }

        // Thrown after the save so the new status, retry count and attempts persist before
        // Hangfire marks the job failed.
        if (error != null)
            throw error;

        return sendResult.Attempts;
    }

    /// <summary>
    /// Before sending a reminder for a flow action, checks that the action still needs doing; if
    /// not, the notification is deleted together with its rows in NotificationDocuments and
    /// NotificationAttempts.
    /// </summary>
    internal async Task sendForPendingFlowActionAsync(
        Guid notificationId,
        Guid flowActionId,
        Guid? ruleUserId,
        PerformContext context,
        CancellationToken ct
    )
    {
        var notification = await notificationRepository.SelectByIdAsync(notificationId);

        var flowAction = await dbContext.FlowActions
            .Include(fa => fa.Document)
            .FirstOrDefaultAsync(fa => fa.Id == flowActionId, ct);
        
        // The cast to Guid? lets the entity ID compare directly with the nullable parameter inside
        // the query.
        var ruleUser = ruleUserId.HasValue ? await dbContext.SignRuleUsers
            .FirstOrDefaultAsync(sru => (Guid?)sru.Id == ruleUserId, ct) : null;
        
        // A missing flow action or document makes the first comparison true, so it also leads to
        // deletion. Otherwise the notification is dropped when the document or action is no longer
        // Pending, the rule user has already signed or refused, or the document is deleted.
        if (flowAction?.Document?.Status != DocumentStatus.Pending ||
            flowAction.Status != ActionStatus.Pending ||
            ((ruleUser?.SignatureDate != null) || (ruleUser?.RefusalDate != null) || flowAction.Document?.IsDeleted == true))
        {
            // Delete notifications that are no longer required
            var notificationDocument = await dbContext.NotificationDocuments.Where(nd => nd.NotificationId == notificationId).ToListAsync(ct);
            var notificationAttempts = await dbContext.NotificationAttempts.Where(na => na.NotificationId == notificationId).ToListAsync(ct);

            // The dependent rows are removed in the same SaveChangesAsync as the notification, so
            // the delete commits as one unit.
            dbContext.RemoveRange(notificationDocument);
            dbContext.RemoveRange(notificationAttempts);
            dbContext.Remove(notification);
            
            await dbContext.SaveChangesAsync(ct);
            return;
        }

        // Send notification
        await sendAsync(notification, ct, context, true);
    }

    /// <summary>
    /// Compares IDs only: any version with a larger ID counts as newer, so this works only while
    /// version IDs increase in creation order.
    /// </summary>
    private async Task<bool> checkTermsVersionIsOutdatedAsync(int termsVersionId, CancellationToken ct)
    {
        // Check if there are newer terms versions available. Since we never actually delete versions, we can simply
        // check if any version with a higher ID exists.
        return await dbContext.TermsOfUseVersions.AnyAsync(tov => tov.Id > termsVersionId, ct);
    }
    
    private async Task createTermsOfUseNotificationJobsAsync(int termsVersionId, CancellationToken ct)
    {
        // Check if there are newer terms versions available. Since we never actually delete versions, we can simply
        // check if any version with a higher ID exists.
        if (await checkTermsVersionIsOutdatedAsync(termsVersionId, ct))
        {
            logger.LogInformation("Aborted terms batch file generation for version {TermsVersionId}", termsVersionId);

            return;
        }

        // offset advances by the page size each loop, and fileIndex follows the page number, so
        // page n is always written as batch-n.
        var offset = 0;
        var fileIndex = 0;

        List<Guid> part;
        do
        {
            // For on-premises installations customers typically want to send Terms of Use update emails only to users
            // in their own organization; they're not interested in e-mailing basically everyone in the world.
            IQueryable<Guid> query;
            // Two sources of user IDs: users holding a subscription access entry with non-zero
            // RoleFlags, or every user. Both are sorted by ID so that paging with OFFSET/FETCH or
            // Skip/Take stays stable between queries.
            if (termsOfUseConfig.SendTermsOfUseUpdateOnlyToSubscriptionUsers)
            {
                // The values are passed as SqlParameters, and DISTINCT removes duplicates from
                // users with several subscription access rows.
                query = dbContext.Database.SqlQueryRaw<Guid>(@" SELECT DISTINCT [a].[Id]
 FROM [Agents] AS [a]
 INNER JOIN [SubscriptionAccess] AS [s] ON [a].[Id] = [s].[AgentId]
 WHERE [a].[Discriminator] = N'User' AND [s].[RoleFlags] <> 0
 ORDER BY [a].[Id]
 OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY",
                    new Microsoft.Data.SqlClient.SqlParameter("@offset", offset),
                    new Microsoft.Data.SqlClient.SqlParameter("@limit", termsOfUseConfig.MaxItemsRetrievedFromDatabase)
                );
            }
            else
            {
                query = dbContext.Users
                    .AsNoTracking()
                    .Select(u => u.Id)
                    .OrderBy(u => u)
                    .Skip(offset)
                    .Take(termsOfUseConfig.MaxItemsRetrievedFromDatabase);
            }
            
            part = await query.ToListAsync(ct);
            
            // An empty page writes no file, but fileIndex still advances; with limit 1000 and
            // exactly 2000 users, pages 0 and 1 are written, page 2 is empty, and the loop ends.
            if (part.Count > 0)
            {
                var currentFileName = string.Format(BatchFileNamePattern, termsVersionId, fileIndex);
                // The writer is disposed inside the block so its buffered text is flushed before
                // the blob stream itself is disposed at the end of the iteration.
                await using var write = await blobStorage.OpenWriteAsync(BlobStorageFolders.NewTermsOfUse, currentFileName);
                await using (var writer = new StreamWriter(write, Encoding.UTF8))
                {
                    // One GUID per line separated by Environment.NewLine, which the processing
                    // step splits on, so both sides must run where that value is the same.
                    await writer.WriteAsync(string.Join(Environment.NewLine, part));
                }
            }
            fileIndex++;
            // The loop repeats only while a page comes back full; with limit 1000 and 2500 users
            // the pages hold 1000, 1000 and 500, giving files 0, 1 and 2.
            offset += termsOfUseConfig.MaxItemsRetrievedFromDatabase;
        }
        while (part.Count == termsOfUseConfig.MaxItemsRetrievedFromDatabase);

        logger.LogInformation("Created {Count} batch files for Terms of Use notifications for version {TermsVersionId}", fileIndex, termsVersionId);

        // Starts the processing chain at file 0 right away; later files are scheduled one at a
        // time by the processing job.
        jobScheduler.Enqueue<INotifyJob>(n =>
            n.RunProcessTermsOfUseNotificationBatchAsync(termsVersionId, 0, JobCancellationToken.Null)
        );
    }
    
    private async Task processTermsOfUseNotificationBatchAsync(int termsVersionId, int fileIndexNumber, CancellationToken ct)
    {
        // Cleanup walks forward from the current index and stops at the first missing file, so
        // files after a gap in the sequence are left in storage.
        if (await checkTermsVersionIsOutdatedAsync(termsVersionId, ct))
        {
            // Remove the remaining batch files of the outdated version
            var index = fileIndexNumber;
            var outdatedFileName = string.Format(BatchFileNamePattern, termsVersionId, index);
            while (await blobStorage.ExistsAsync(BlobStorageFolders.NewTermsOfUse, outdatedFileName))
            {
                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.NewTermsOfUse, outdatedFileName);
                index++;
                outdatedFileName = string.Format(BatchFileNamePattern, termsVersionId, index);
            }

            logger.LogInformation("Skipping Terms of Use notification batch processing for version {TermsVersionId} as newer versions exist", termsVersionId);

            return;
        }

        var fileName = string.Format(BatchFileNamePattern, termsVersionId, fileIndexNumber);
        // The stream stays open for the rest of the method and is disposed on return.
        await using var stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.NewTermsOfUse, fileName);

        // A missing file ends the chain; this is how the last job notices that every file has been
        // processed.
        if (stream == null)
        {
            logger.LogInformation("All Terms of Use batch files for version {TermsVersionId} have been processed", termsVersionId);

            return;
        }

        using (var reader = new StreamReader(stream, Encoding.UTF8))
        {
            var content = await reader.ReadToEndAsync(ct);

            // Lines that do not parse as a GUID become Guid.Empty and are filtered out, so a
            // corrupt line is skipped rather than failing the batch.
            var validUserIds = content
                .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => Guid.TryParse(line, out var userId) ? userId : Guid.Empty)
                .Where(userId => userId != Guid.Empty)
                .ToList();

            // Each chunk becomes one query with an IN list of up to 1000 IDs; users deleted since
            // the file was written simply do not come back.
            foreach (var chunk in validUserIds.Chunk(1000)) // Load users in chunk of 1000
            {
                ct.ThrowIfCancellationRequested();

                var validUsersQuery = dbContext.Users
                    .AsNoTracking()
                    .Where(u => chunk.Contains(u.Id));

                var users = await validUsersQuery
                    .Select(u => new { u.Id, u.EmailAddress, u.Name, u.NotificationLanguageCode })
                    .ToListAsync(ct);

                // An unrecognised NotificationLanguageCode is handled by ToNullableEnum, and the
                // resulting nullable language picks the culture used for that user's message.
                var validUsers = users
                    .Select(u => new UserDisplayModel
                    {
                        Id = u.Id,
                        EmailAddress = u.EmailAddress,
                        Name = u.Name,
                        NotificationLanguage = u.NotificationLanguageCode.ToNullableEnum<NotificationLanguage>(),
                    })
                    .ToList();

                // Process these users' notifications in chunks of 100
                foreach (var batch in validUsers.Chunk(100))
                {
                    ct.ThrowIfCancellationRequested();

                    // Each group of 100 is saved separately, so a failure in a later group leaves
                    // earlier groups' notifications committed.
                    await processTermsOfUseUserBatchAsync(batch, termsVersionId, ct);
                }
            }

            logger.LogInformation("Processed Terms of Use notifications from batch file {FileName} for version {TermsVersionId} (File index: {FileIndexNumber})", fileName, termsVersionId, fileIndexNumber);

            ct.ThrowIfCancellationRequested();

            // Schedule the next batch job
            var nextIndex = fileIndexNumber + 1;
            // The next file is scheduled before this one is deleted, and after
            // ProcessingDelayInMinutes, which spaces out the load of successive batches.
            jobScheduler.Schedule<INotifyJob>(
                n => n.RunProcessTermsOfUseNotificationBatchAsync(termsVersionId, nextIndex, JobCancellationToken.Null),
                TimeSpan.FromMinutes(termsOfUseConfig.ProcessingDelayInMinutes));

            try
            {
                // A failed delete only logs a warning; the next job reads a different index, so a
                // leftover file does not stop the chain.
                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.NewTermsOfUse, fileName);
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, "Failed to delete Terms of Use batch file {FileName} for version {TermsVersionId}", fileName, termsVersionId);
            }
        }
    }

    /// <summary>
    /// Creates and sends every notification in the group first, then adds them to the context,
    /// stages their attempts and saves once. sendAsync runs with saveChanges false, so nothing is
    /// written per user.
    /// </summary>
    private async Task processTermsOfUseUserBatchAsync(IEnumerable<UserDisplayModel> userBatch, int termsVersionId, CancellationToken ct)
    {
        var notifications = new List<Notification>();
        var notificationAttempts = new List<IReadOnlyList<ProviderAttemptData>>();
        foreach (var userDisplay in userBatch)
        {
            ct.ThrowIfCancellationRequested();

            // The culture context stays active through creation and sending, so the notification
            // content is produced in the user's language.
            using var _ = generalConfig.GetCultureInfo(userDisplay.NotificationLanguage).CreateContext();
            var notification = await notificationRepository.CreateTermsOfUseNotificationAsync(userDisplay.Id, userDisplay.EmailAddress!, userDisplay.Name, termsVersionId);
            notifications.Add(notification);
            notificationAttempts.Add(await sendNotificationWithRetryAsync(notification, ct));
        }
        dbContext.Notifications.AddRange(notifications);
        // notifications and notificationAttempts are filled in step, so the same index pairs each
        // notification with its own attempts.
        for (int i = 0; i < notifications.Count; i++)
        {
            if (notificationAttempts[i].Count > 0)
            {
                notificationAttemptRepository.Stage(notifications[i].Id, notificationAttempts[i]);
            }
        }
        
        await dbContext.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Tries up to maxAttempts times, waiting one second between tries. Only a successful try
    /// returns attempts; if every try throws, the empty list is returned and no attempts are staged
    /// for that notification.
    /// </summary>
    private async Task<IReadOnlyList<ProviderAttemptData>> sendNotificationWithRetryAsync(Notification notification, CancellationToken ct, int maxAttempts = 2)
    {
        var attempts = Array.Empty<ProviderAttemptData>() as IReadOnlyList<ProviderAttemptData>;
        var attempt = 1;
        while (attempt <= maxAttempts)
        {
            try
            {
                // A failed try leaves the status Pending because the null context makes RetryCount
                // 1, so the next try passes sendAsync's Pending guard.
                attempts = await sendAsync(notification, ct, null, false);
                return attempts;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error sending Terms of Use notification to {Recipient} - {Attempt}st attempt", notification.Recipient, attempt);
                if (attempt < maxAttempts)
                {
                    await Task.Delay(1000, ct); // Wait 1s before retry
                }
            }
            attempt++;
        }
        return attempts;
    }

    /// <summary>
    /// FirstAsync throws when the user ID does not exist, which fails the job before any
    /// notification is created.
    /// </summary>
    private async Task sendTermsOfUseNotificationJobsAsync(Guid id, int termsVersionId, CancellationToken ct, PerformContext context)
    {
        // Fetch the user details using the provided ID
        var user = await dbContext.Users
            .AsNoTracking()
            .FirstAsync(u => u.Id == id, ct);

        // Using the user's language preference, create a notification for this user
        using var _ = generalConfig.GetCultureInfo(user.NotificationLanguage).CreateContext();
        var notification = await notificationRepository.CreateTermsOfUseNotificationAsync(user, termsVersionId);
        // Added before sending so that sendAsync's SaveChangesAsync inserts the notification
        // together with its status and attempts.
        dbContext.Add(notification);

        // Send notification
        await sendAsync(notification, ct, context, true, false);
    }
    
    /// <summary>
    /// Sends only while SendDate is unset; otherwise it reports failure with no attempts. Token
    /// notifications whose content has a numeric prefix before the first "|" go out as token
    /// messages: "4821|text" gives Token 4821 and Template "text". Other content is sent whole as a
    /// plain message.
    /// </summary>
    private async Task<SendResult> sendSmsAsync(Notification notification, bool isResend, CancellationToken ct)
    {
        if (notification.SendDate == null)
        {
            var content = await notificationRepository.GetContentAsync(notification);
            var split = content.Split("|", 2, StringSplitOptions.None);
            if (notification.Type == NotificationType.Token && split.Length == 2 && int.TryParse(split[0], out int tokenNumber))
            {
                var smsToken = new SmsTokenMessage()
                {
                    Template = split[1],
                    To = notification.Recipient,
                    Token = tokenNumber,
                };
                var result = await smsSender.SendTokenAsync(smsToken, isResend, ct);
                // The provider name comes from the first successful attempt; it stays null when no
                // attempt succeeded.
                notification.ProviderName = result.FirstOrDefault(a => a.IsSuccess)?.ProviderName;
                return new SendResult(true, result);
            }
            else
            {
                var message = new SmsMessage() { To = notification.Recipient, Body = content };
                var result = await smsSender.SendMessageAsync(message, isResend, ct);
                notification.ProviderName = result.FirstOrDefault(a => a.IsSuccess)?.ProviderName;
                return new SendResult(true, result);
            }
        }

        return new (false, []);
    }
    
    /// <summary>
    /// Builds the message with the unsubscribe link and optional tracking, checks the block list
    /// and the sender configuration, then sends. If the provider rejects the size with
    /// ExceededStorageAllocation, it sends once more without attachments, and the attempts from
    /// both sends are combined.
    /// </summary>
    private async Task<SendResult> sendEmailAsync(Notification notification, bool isResend, CancellationToken ct)
    {
        var attempts = new List<ProviderAttemptData>();

        // Add attachments (for auditing)
        var attachments = await getAttachmentsAsync(notification);

        // Create dynamic ReplyTo email address (of the sender)
        var replyToAddresses = new List<string>();
        // Reply-to is added only when the document creator is a User with an email address; the
        // query ignores query filters so deleted documents are found too.
        if (appGeneralConfig.ReplyToDocumentCreator && notification.DocumentId.HasValue)
        {
            var doc = dbContext.Documents
                .IgnoreQueryFilters()
                .Include(d => d.CreatedBy)
                .FirstOrDefault(d => d.Id == notification.DocumentId.Value);
            if (doc.CreatedBy is User user && !string.IsNullOrEmpty(user.EmailAddress))
            {
                replyToAddresses.Add(user.EmailAddress!);
            }
        }
        var content = unsubscribeService.AddUnsubscribeUrl(await notificationRepository.GetContentAsync(notification), notification.Recipient);
        if (appEmailConfig.Value.EnableTracking)
        {
            content = emailTrackingService.TrackEmail(content, notification.Id);
        }

        var blocked = await checkRecipientBlockedAsync(notification.Recipient);
        // Token notifications are sent even to blocked recipients; any other type is marked
        // NotSent_Blocked and returned without a provider call.
        if (blocked && notification.Type != NotificationType.Token)
        {
            notification.Status = NotificationStatus.NotSent_Blocked;
            return new SendResult(false, attempts);
        }

        // Sets SendError directly with no exception, so sendAsync records no error and the job
        // does not retry.
        if (!emailConfig.Value.Enabled)
        {
            notification.Status = NotificationStatus.SendError;
            notification.LastSendError = "No e-mail sender configuration has been found.";
            return new SendResult(false, attempts);
        }

        var message = new EmailMessage()
        {
            To = new EmailAddress(notification.Recipient),
            Subject = notification.Subject,
            Body = content,
            IsBodyHtml = notification.IsContentHtml,
            Attachments = attachments?.Select(EmailSenderUtil.ConvertFromSystemNetMail).ToList(),
            ReplyToAddresses = replyToAddresses,
            SenderName = notification.SenderName,
        };

        IReadOnlyList<ProviderAttemptData> result;
        try
        {
            result = await mailSender.SendAsync(message, isResend, ct);
        }
        catch (NotificationDeliveryException ex) when (
            ex.InnerException is SmtpException { StatusCode: SmtpStatusCode.ExceededStorageAllocation }
        )
        {
            // Email send fails because attachments are too big - send email without attachments instead.
            attempts.AddRange(ex.Attempts);
            // Dropping the attachments lets the body still reach the recipient; a second failure
            // is rethrown with the attempts from both sends so none are lost.
            message.Attachments = null;
            try
            {
                result = await mailSender.SendAsync(message, isResend, ct);
            }
            catch (NotificationDeliveryException ex2)
            {
                attempts.AddRange(ex2.Attempts);
                throw new NotificationDeliveryException(attempts, ex2.InnerException ?? ex2);
            }
        }
        attempts.AddRange(result);

        notification.ProviderName = result.FirstOrDefault(a => a.IsSuccess)?.ProviderName;
            
        return new SendResult(true, attempts);
    }
    
    private async Task<bool> checkRecipientBlockedAsync(string recipient)
    {
        if (!appEmailConfig.Value.EnableUnsubscribe)
        {
            return false;
        }

        return await blockedRecipientService.CheckBlockedAsync(recipient);
    }
    
    /// <summary>
    /// Returns null for types without attachments and whenever the document conditions fail; the
    /// invoice branch returns a list even when it holds no attachment.
    /// </summary>
    private async Task<List<System.Net.Mail.Attachment>?> getAttachmentsAsync(Notification notification)
    {
        var attachments = new List<System.Net.Mail.Attachment>();
        switch (notification.Type)
        {
            case NotificationType.Invoice:
            case NotificationType.InvoiceError:
                // The notification's EntityId holds the invoice key as a Guid, and BusinessService
                // turns it back into the integer ID.
                int invoiceId = business.GuidToInt(notification.EntityId!.Value);
                var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);
                var invoiceAttachment = notificationService.GetInvoiceAttachment(invoice);
                if (invoiceAttachment != null)
                    attachments.Add(await notificationService.ConvertToEmailAttachmentAsync(invoiceAttachment));
                return attachments;
            case NotificationType.DocumentConcluded:
            case NotificationType.DocumentRejected:
                if (notification.DocumentId.HasValue)
                {
                    var doc = await documentRepository.SelectByIdAsync(notification.DocumentId.Value);
                    // Attachments are added only to concluded documents smaller than
                    // EmailAttachmentSizeLimit; public attachments go in before the document file.
                    if (doc.IsConcluded && doc.FileSize < appGeneralConfig.EmailAttachmentSizeLimit)
                    {
                        if (appGeneralConfig.SendPublicAttachmentFilesWithDocumentConcludedEmail)
                        {
                            await addDocumentPublicAttachmentsAsync(doc, attachments);
                        }

                        // The resolver picks which file variant to attach from the document and
                        // the three download-related configs.
                        var fileType = DocumentConcludedAttachmentTypeResolver.Resolve(
                            doc,
                            appGeneralConfig,
                            documentDownloadConfig,
                            printerFriendlyConfig
                        );

                        // The file is produced under the recipient's culture, so any content
                        // generated during download matches their language.
                        using (resolveNotificationLanguage(doc, notification))
                        {
                            var (stream, role, filename) = await documentService.GetDocumentFileAsync(doc.Id, fileType, false);

                            attachments.Add(
                                notificationService.CreateAttachment(stream, role, filename)
                            );
                        }
                        return attachments;
                    }
                }
                break;
            case NotificationType.DocumentCreated:
            case NotificationType.DocumentRejected_Observers:
            case NotificationType.DocumentPending:
                if (appGeneralConfig.SendOriginalFileWithPendingActionEmail)
                {
                    if (notification.DocumentId.HasValue)
                    {
                        var originalDoc = await documentRepository.SelectByIdAsync(notification.DocumentId.Value);
                        // Same size rule as for concluded documents, but the original uploaded
                        // file is attached instead of a resolved variant.
                        if (originalDoc.FileSize < appGeneralConfig.EmailAttachmentSizeLimit)
                        {
                            if (appGeneralConfig.SendPublicAttachmentFilesWithPendingActionEmail)
                            {
                                await addDocumentPublicAttachmentsAsync(originalDoc, attachments);
                            }

                            using (resolveNotificationLanguage(originalDoc, notification))
                            {
                                var (stream, role, filename) = await documentService.GetDocumentFileAsync(originalDoc.Id, DocumentDownloadTypes.Original, false);

                                attachments.Add(
                                    notificationService.CreateAttachment(stream, role, filename)
                                );
                            }
                            return attachments;
                        }
                    }
                }
                break;
            default:
                return null;
        }
        return null;
    }

    /// <summary>
    /// Collects the recipient's language from each flow action that includes them and from each
    /// observer entry for them, then picks the most frequent non-null value. [en, en, pt, null]
    /// gives en; for a tie such as [pt, en], MaxBy keeps the first, pt.
    /// </summary>
    private IDisposable resolveNotificationLanguage(Document doc, Notification notification)
    {
        // Attempt to resolve recipient's language preference
        var languages = doc.FlowActions.FindAll(fa => fa.GetUsers().Exists(u => u.Id == notification.UserId))
            .ConvertAll(fa => (fa as IUserNotifiable)?.GetNotificationLanguage(
                fa switch
                {
                    SignRule r => r.SignRuleUsers.FirstOrDefault(sru => sru.UserId == notification.UserId)?.Id,
                    ApproverRule r => r.ApproverRuleUsers.FirstOrDefault(aru => aru.UserId == notification.UserId)?.Id,
                    _ => null
                })
            );

        languages.AddRange(doc.Observers.Where(o => o.UserId == notification.UserId).Select(o => ((IUserNotifiable)o).GetNotificationLanguage()));

        var language = languages.Where(l => l.HasValue).MaxBy(l => languages.Count(x => x == l));

        return generalConfig.GetCultureInfo(language).CreateContext();
    }

    /// <summary>
    /// All or nothing: the document size plus every public attachment must stay under the limit,
    /// otherwise none are added. With a 10 MB limit, a 4 MB document and public files of 3 MB and 4
    /// MB total 11 MB, so none go in.
    /// </summary>
    private async Task addDocumentPublicAttachmentsAsync(Document doc, List<System.Net.Mail.Attachment> attachmentList)
    {
        long attachmentsSize = doc.FileSize;
        List<Entities.Attachment> publicAttachments = new List<Entities.Attachment>();

        if (doc.Attachments == null || doc.Attachments.Count == 0)
        {
            // Asks the repository to load public attachments only when the collection is null or
            // empty; the loop below still reads doc.Attachments and filters on IsPrivate.
            await attachmentRepository.LoadPublicAttachmentsAsync(doc);
        }

        foreach (Entities.Attachment attachment in doc.Attachments)
        {
            if (attachment.IsPrivate == false)
            {
                attachmentsSize += attachment.FileSize;
                publicAttachments.Add(attachment);
            }
        }

        if (attachmentsSize >= appGeneralConfig.EmailAttachmentSizeLimit)
        {
            return;
        }
        
        foreach (Entities.Attachment attachment in publicAttachments)
        {
            (Stream stream, string fileName, string? contentType) = await attachmentService.GetFileAsync(attachment);
            attachmentList.Add(notificationService.CreateAttachment(stream, fileName, contentType));
        }
    }

    private async Task<SendResult> sendPushAsync(Notification notification)
    {
        // The stored subject carries both the display subject and an action URL, which
        // MailFormatter separates for the push payload.
        var (subject, actionUrl) = mailFormatter.ParseActionUrlSubject(notification.Subject);
        var content = await notificationRepository.GetContentAsync(notification);
            
        await pushNotificationSender.SendAsync(notification.Recipient, subject, content, actionUrl);
            
        // Push and WhatsApp sends report success with no attempts, so nothing is staged and
        // ProviderName stays unset.
        return new SendResult(true, Array.Empty<ProviderAttemptData>());
    }

    private async Task<SendResult> sendWhatsappAsync(Notification notification)
    {
        // For WhatsApp, the stored content is a serialized template message rather than text; it
        // is deserialized into the template name, parameters and language code.
        var serializedWhatsappMessage = await notificationRepository.GetContentAsync(notification);
        var whatsappMessage = whatsappMessageSerializer.Deserialize(serializedWhatsappMessage);
        
        await whatsappSender.SendTemplateMessageAsync(notification.Recipient, whatsappMessage.TemplateName, whatsappMessage.HeaderParameters, whatsappMessage.BodyParameters, whatsappMessage.ButtonUrlParameter, whatsappMessage.LanguageCode);
        
        return new SendResult(true, []);
    }
}
