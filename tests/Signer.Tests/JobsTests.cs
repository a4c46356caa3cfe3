/*
 * Drives each background job the signing site schedules against a started host and checks what it
 * leaves behind. Each job is resolved by its interface from a fresh DI scope and run with
 * Hangfire's null cancellation token. Its effects are then read through another scope's
 * AppDbContext, blob storage or Hangfire's job storage. Report tests find the produced file by
 * following the ReportAvailable notification's link to a temp blob. Batch tests first store their
 * arguments as a JSON blob, then add the batch row that points at that blob.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Jobs.Reports;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using OfficeOpenXml;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The Hangfire jobs the site schedules, as JobsStartup registers them on the started site (their
/// interfaces resolved from a scope, as Hangfire activates them), then the rules they rest on.
/// </summary>
public class JobsTests : SignerHostTests
{
    // SMS through the SMS library's own simulator provider (it logs the message and answers an id); batches of one
    // document a round; electronic signatures on.
    protected override string[] Settings => ["--SMS:Type=Simulator", "--Batches:NumberDocumentsPerSignatureRound=1", "--ElectronicSignature:Enabled=true"];

    /// <summary>
    /// Each run gets its own scope, so its scoped services and AppDbContext are disposed when the
    /// job returns. A job run twice, as in the notify test, therefore starts from what the database
    /// holds, not from entities tracked by an earlier run.
    /// </summary>
    private async Task runAsync<TJob>(Func<TJob, Task> run)
    {
        using var scope = host.Services.CreateScope();
        await run(scope.ServiceProvider.GetRequiredService<TJob>());
    }

    /// <summary>
    /// Reads through a context created after the job finished, so assertions see saved rows rather
    /// than the job scope's change tracker. The delegate must materialize its query, with
    /// SingleAsync, ToListAsync and the like, before the scope is disposed.
    /// </summary>
    private async Task<T> readAsync<T>(Func<AppDbContext, Task<T>> read)
    {
        using var scope = host.Services.CreateScope();
        return await read(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    /// <summary>
    /// SaveChangesAsync runs on the same scope's AppDbContext after SetSettingAsync, so whatever
    /// the service staged there is written before a job, in its own scope, reads the setting.
    /// </summary>
    private async Task setAsync<T>(SettingKey<T> key, T value)
    {
        using var scope = host.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<SettingService>().SetSettingAsync(key, value);
        await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
    }

    [Fact]
    public async Task SynchronizeIdentifiersCopiesScalarIdentifiersAndSkipsThoseStoredUnderAnotherType()
    {
        // The copied identifier must carry whatever type the configured scope calls its default,
        // so the test reads that type instead of fixing one. Other is then whichever of Passport
        // and Cpf is not the default.
        var type = host.Services.GetRequiredService<IOptions<IdentifierScopeConfig>>().Value.GetDefaultIdentifierType();
        var other = type == IdentifierTypes.Passport ? IdentifierTypes.Cpf : IdentifierTypes.Passport;
        // This user has only the scalar Identifier and no Identifier row, which gives the job
        // something to copy.
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", Identifier = "52998224725" });
        var caio = await addAsync(new User { Id = Guid.NewGuid(), Name = "Caio", Subject = "sub-caio", Identifier = "AB123456" });
        // The second user's scalar value already exists as a row of the other type. The job must
        // leave it alone and add no second row under the default type.
        await addAsync(new Identifier { Id = Guid.NewGuid(), UserId = caio.Id, Value = "AB123456", Type = other, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow });

        // Off until the setting turns it on.
        await runAsync<ISynchronizeIdentifiersJob>(j => j.RunAsync(JobCancellationToken.Null));
        // The job ran with the setting unset and wrote nothing for the first user, so the enable
        // setting defaults to off.
        Assert.False(await readAsync(db => db.Identifiers.AnyAsync(i => i.UserId == bia.Id)));

        await setAsync(Constants.Settings.SynchronizeIdentifiersEnabled, true);
        await runAsync<ISynchronizeIdentifiersJob>(j => j.RunAsync(JobCancellationToken.Null));

        // Both users' rows are read in one query, so the two checks below see the same snapshot.
        var rows = await readAsync(db => db.Identifiers.Where(i => i.UserId == bia.Id || i.UserId == caio.Id).ToListAsync());
        // Assert.Single with a predicate fails on zero or two matching rows, so the job copied the
        // first user's identifier exactly once.
        var copied = Assert.Single(rows, i => i.UserId == bia.Id);
        Assert.Equal(("52998224725", type), (copied.Value, copied.Type));
        // Single also proves the second user got no copy under the default type beside the
        // existing row.
        Assert.Equal(other, Assert.Single(rows, i => i.UserId == caio.Id).Type);
    }

    [Fact]
    public async Task CertificateExpirationCheckForgetsTheNotifiedMilestoneWhenNoCertificateIsInUse()
    {
        // A notified milestone is stored as if a warning had already gone out. Its text only
        // serves as a non-null marker.
        await setAsync(Constants.Settings.InstanceSignatureCertificateNotifiedExpirationMilestone, "D30-20261214");

        await runAsync<ICheckInstanceSignatureCertificateExpirationJob>(j => j.RunAsync(JobCancellationToken.Null));

        // SingleAsync throws when there is no row, so the settings row must still exist. Only its
        // Value has to be null: the job clears the milestone rather than deleting the setting.
        Assert.Null(await readAsync(db => db.Settings
            .Where(s => s.Key == Constants.Settings.InstanceSignatureCertificateNotifiedExpirationMilestone.Key)
            .Select(s => s.Value).SingleAsync()));
    }

    [Fact]
    public async Task InvoicesOfEndedMonthsAreScheduledToCloseAndCloseUnpaid()
    {
        var plan = await addAsync(new BillingPlan { Id = Guid.NewGuid(), Name = "Postpaid", IsDefaultPlan = true, IsAvailable = true, UpdateDate = DateTimeOffset.UtcNow });
        // Two months back is always an ended month, whatever today's day is. The second invoice is
        // a month ahead, so its month has not ended.
        var ended = DateTime.UtcNow.AddMonths(-2);
        var invoice = await addAsync(new Invoice { SubscriptionId = org.Id, Year = ended.Year, Month = ended.Month, Status = InvoiceStatus.Open });
        var current = await addAsync(new Invoice { SubscriptionId = org.Id, Year = DateTime.UtcNow.AddMonths(1).Year, Month = DateTime.UtcNow.AddMonths(1).Month, Status = InvoiceStatus.Open });

        // The check job only schedules closings. Nothing is closed until the close job is run
        // explicitly below.
        await runAsync<ICheckInvoicesToCloseJob>(j => j.RunAsync(JobCancellationToken.Null));

        // Reads Hangfire's scheduled set, not the enqueued one, and keeps the CloseInvoiceJob
        // entries. The first argument is cast to int, so an invoice id is an integer assigned on
        // insert.
        var scheduled = JobStorage.Current.GetMonitoringApi().ScheduledJobs(0, 100).Select(j => j.Value.Job)
            .Where(j => j.Type == typeof(CloseInvoiceJob)).Select(j => (int)j.Args[0]).ToList();
        // The list is exactly the ended invoice: the future month is not scheduled, and no invoice
        // is scheduled twice.
        Assert.Equal([invoice.Id], scheduled);

        // The close job is run directly instead of waiting for the schedule. The test resolves
        // ICloseInvoiceJob, while the scheduled entry records the concrete CloseInvoiceJob.
        await runAsync<ICloseInvoiceJob>(j => j.RunAsync(invoice.Id, JobCancellationToken.Null));

        var statuses = await readAsync(db => db.Invoices.Where(i => i.SubscriptionId == org.Id).ToDictionaryAsync(i => i.Id, i => i.Status));
        // Closing an unpaid invoice moves it from Open to Pending. The invoice for the month ahead
        // stays Open.
        Assert.Equal(InvoiceStatus.Pending, statuses[invoice.Id]);
        Assert.Equal(InvoiceStatus.Open, statuses[current.Id]);
    }

    [Fact]
    public async Task NotifySendsAPlannedSmsThroughTheConfiguredProviderOnce()
    {
        var id = Guid.NewGuid();
        using (var scope = host.Services.CreateScope())
        {
            // The message text is saved through NotificationRepository under the notification's
            // id, and the row's Content is left empty. The job has to fetch the text from the
            // repository.
            await scope.ServiceProvider.GetRequiredService<NotificationRepository>().SaveContentAsync(id, "Your document is waiting");
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.Add(new Notification { Id = id, Content = "", Type = NotificationType.DocumentPending, RecipientType = RecipientType.Sms, Recipient = "+5561999998888" });
            await db.SaveChangesAsync();
        }

        // The first run sends through the simulator provider configured in Settings.
        await runAsync<INotifyJob>(j => j.RunAsync(id, JobCancellationToken.Null));
        // A second run finds it sent and sends nothing.
        await runAsync<INotifyJob>(j => j.RunAsync(id, JobCancellationToken.Null));

        var sent = await readAsync(db => db.Notifications.SingleAsync(n => n.Id == id));
        // After two runs, ProviderName is Default and RetryCount is 1, so the second run neither
        // sent nor counted a try.
        Assert.Equal((NotificationStatus.SentToProvider, "Default", 1), (sent.Status, sent.ProviderName, sent.RetryCount));
        // A single NotificationAttempts row confirms that only one send was attempted.
        Assert.Equal(1, await readAsync(db => db.NotificationAttempts.CountAsync(a => a.NotificationId == id)));
    }

    [Fact]
    public async Task ExpireDocumentsExpiresThoseWhoseDeadlinePassedAndDropsItsArguments()
    {
        // A minimal pending document with a unique ten-character Key and its own SignedDocument.
        // The documents this builds differ only in ExpirationDate.
        Document document(DateTimeOffset expiration) => new()
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
            ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.Pending, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
            CreatedById = ana.Id, SubscriptionId = org.Id, ExpirationDate = expiration,
        };
        // One deadline is an hour past and one is a day ahead, so only the first is due.
        var late = await addAsync(document(DateTimeOffset.UtcNow.AddHours(-1)));
        var early = await addAsync(document(DateTimeOffset.UtcNow.AddDays(1)));
        // The job receives a blob name, not the ids. Both ids are serialized into the
        // ExpireDocumentsJson folder under this random name, so the job still decides which of
        // them are due.
        var args = Guid.NewGuid().ToString();
        var blobs = host.Services.GetRequiredService<BlobStorage>();
        await blobs.PutAsync(BlobStorageFolders.ExpireDocumentsJson, args, new MultipleDocumentsJobArguments { DocumentIds = [late.Id, early.Id] }.Serialize());

        await runAsync<IExpireDocumentJob>(j => j.RunExpireDocumentAsync(args, JobCancellationToken.Null));

        var statuses = await readAsync(db => db.Documents.Where(d => d.Id == late.Id || d.Id == early.Id).ToDictionaryAsync(d => d.Id, d => d.Status));
        Assert.Equal((DocumentStatus.Expired, DocumentStatus.Pending), (statuses[late.Id], statuses[early.Id]));
        // The argument blob is gone after the run. GetIfExistsAsync yields null for it, and the
        // assertion relies on that.
        Assert.Null(await blobs.GetIfExistsAsync(BlobStorageFolders.ExpireDocumentsJson, args));
    }

    [Fact]
    public async Task RestoringAnExpiredDocumentsStatusDropsItsDeadlineOnlyWhenAsked()
    {
        Document expired() => new()
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
            ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.Expired, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
            CreatedById = ana.Id, SubscriptionId = org.Id, ExpirationDate = DateTimeOffset.UtcNow.AddDays(-1),
        };
        // Two identical expired documents. Only the flag passed to the job differs between them.
        var reopened = await addAsync(expired());
        var kept = await addAsync(expired());

        // True asks the job to clear ExpirationDate as well as restoring the status.
        await runAsync<IRestoreDocumentsJob>(j => j.RunRestoreStatusAsync(ana.Id, [reopened.Id], true, JobCancellationToken.Null));
        await runAsync<IRestoreDocumentsJob>(j => j.RunRestoreStatusAsync(ana.Id, [kept.Id], false, JobCancellationToken.Null));

        var docs = await readAsync(db => db.Documents.Where(d => d.Id == reopened.Id || d.Id == kept.Id).ToDictionaryAsync(d => d.Id));
        Assert.Null(docs[reopened.Id].ExpirationDate);
        // This checks only that the status left Expired, not which status it returned to.
        Assert.NotEqual(DocumentStatus.Expired, docs[reopened.Id].Status);
        Assert.Equal(DocumentStatus.Expired, docs[kept.Id].Status);
        // With false the document stays Expired and keeps its deadline, so restoring hinges on
        // removing the deadline.
        Assert.NotNull(docs[kept.Id].ExpirationDate);
    }

    [Fact]
    public async Task GatewayInvoiceCheckWithBillingOffFallsBackToADailyRun()
    {
        // Billing is off in this host, so the job re-registers the FetchInvoices recurring job on
        // a daily cron rather than checking a gateway.
        await runAsync<IPaymentGatewayJob>(j => j.RunCheckGatewayInvoice(JobCancellationToken.Null));

        using var connection = JobStorage.Current.GetConnection();
        // GetRecurringJobs is called as a static extension. Single throws if FetchInvoices is not
        // registered, so the run must have created or kept it; 0 1 * * * is minute zero of hour
        // one each day.
        Assert.Equal("0 1 * * *", Hangfire.Storage.StorageConnectionExtensions.GetRecurringJobs(connection).Single(r => r.Id == RecurringJobs.FetchInvoices.ToString()).Cron);
    }

    /// <summary>
    /// A pending document in org unless another subscription is given. CreationDateUtc is set so
    /// date-filtered reports include or exclude it. A given Folder is a new entity and is saved
    /// along with the document.
    /// </summary>
    private Document reportDocument(string name, DateTime created, Guid? subscriptionId = null, Folder folder = null) => new()
    {
        Id = Guid.NewGuid(), Name = name, Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
        ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.Pending, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
        CreatedById = ana.Id, SubscriptionId = subscriptionId ?? org.Id, CreationDateUtc = created, Folder = folder,
    };

    /// <summary>
    /// The report window. The user and organization tests treat reportEnd as exclusive, while the
    /// folder test expects a document created exactly at reportEnd to appear.
    /// </summary>
    private static readonly DateTime reportStart = new(2026, 11, 1, 0, 0, 0, DateTimeKind.Utc), reportEnd = new(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>The report Ana was told of: the ReportAvailable mail links /api/reports/{id}, the file in the temp folder.</summary>
    private async Task<byte[]> reportAsync()
    {
        using var scope = host.Services.CreateScope();
        // SingleAsync fails when the job sent no ReportAvailable notice or more than one, so each
        // test produces only one successful report for ana.
        var notification = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Notifications.SingleAsync(n => n.UserId == ana.Id && n.Type == NotificationType.ReportAvailable);
        var content = await scope.ServiceProvider.GetRequiredService<NotificationRepository>().GetContentAsync(notification);
        // The report id is the 36-character lowercase hex-and-dash token after api/reports/ in the
        // notification content. It names the blob in the temp folder.
        var id = System.Text.RegularExpressions.Regex.Match(content!, "api/reports/([0-9a-f-]{36})").Groups[1].Value;
        return await scope.ServiceProvider.GetRequiredService<BlobStorage>().GetAsync(BlobStorageFolders.Temp, id);
    }

    /// <summary>
    /// CSV bytes are decoded as Latin-1, one byte per character, which is enough for the id, name
    /// and folder checks made here.
    /// </summary>
    private async Task<string> csvReportAsync() => System.Text.Encoding.Latin1.GetString(await reportAsync());

    [Fact]
    public async Task UserDocumentsReportListsTheDocumentsAnaTakesPartInAndAFailedOneIsNotifiedAsAnError()
    {
        var hers = await addAsync(reportDocument("hers", reportStart.AddDays(1)));
        await addAsync(reportDocument("others", reportStart.AddDays(1)));
        // Both documents lie inside the window. Only the first has a DocumentUser row for ana, and
        // that row is what puts it in her report.
        await addAsync(new DocumentUser { Id = Guid.NewGuid(), DocumentId = hers.Id, UserId = ana.Id });

        await runAsync<IUserDocumentsReportJob>(j => j.RunAsync(ana.Id, reportStart, reportEnd, ReportFileTypes.Csv, JobCancellationToken.Null));
        var csv = await csvReportAsync();
        // The included document is found by its id, while the excluded one is checked by its name.
        Assert.Contains(hers.Id.ToString(), csv);
        Assert.DoesNotContain("others", csv);

        // PDF is built only in the request: the job tells Ana it failed.
        await runAsync<IUserDocumentsReportJob>(j => j.RunAsync(ana.Id, reportStart, reportEnd, ReportFileTypes.Pdf, JobCancellationToken.Null));
        // The awaited run returned normally, so the failure surfaces as a ReportError notification
        // rather than an exception from RunAsync.
        Assert.True(await readAsync(db => db.Notifications.AnyAsync(n => n.UserId == ana.Id && n.Type == NotificationType.ReportError)));
    }

    [Fact]
    public async Task OrganizationDocumentsReportHoldsDeletedDocumentsAndStopsBeforeTheEndDate()
    {
        var deleted = reportDocument("deleted", reportStart.AddDays(1));
        // IsDeleted is set before the document is added. The organization report must still list
        // it.
        deleted.IsDeleted = true;
        await addAsync(deleted);
        // Created exactly at reportEnd, so it must be left out: this report's upper bound is
        // exclusive.
        await addAsync(reportDocument("atTheEnd", reportEnd));

        // The first id is the requester, who receives the notification; the second is the
        // organization being reported.
        await runAsync<IOrganizationDocumentsReportJob>(j => j.RunAsync(ana.Id, org.Id, reportStart, reportEnd, ReportFileTypes.Csv, JobCancellationToken.Null));

        var csv = await csvReportAsync();
        Assert.Contains(deleted.Id.ToString(), csv);
        Assert.DoesNotContain("atTheEnd", csv);
    }

    [Fact]
    public async Task FolderReportNamesTheFolderOfTheOrganizationsDocumentsUpToTheEndDate()
    {
        // A second subscription whose document lies inside the window. The report is scoped to
        // org, so that document must not appear.
        var other = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Other", CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        // Created exactly at reportEnd yet expected in the report, so this job includes the end
        // date, unlike the organization report.
        var filed = await addAsync(reportDocument("filed", reportEnd, folder: new Folder { Id = Guid.NewGuid(), Name = "Leases", SubscriptionId = org.Id }));
        await addAsync(reportDocument("elsewhere", reportStart.AddDays(1), other.Id));

        await runAsync<IFolderReportJob>(j => j.RunAsync(ana.Id, org.Id, reportStart, reportEnd, ReportFileTypes.Csv, JobCancellationToken.Null));

        // Rows are split on CRLF. The document's row ends with the folder name as its last
        // semicolon-separated column.
        var row = Assert.Single((await csvReportAsync()).Split("\r\n"), l => l.Contains(filed.Id.ToString()));
        Assert.EndsWith(";Leases", row);
        Assert.DoesNotContain("elsewhere", await csvReportAsync());
    }

    [Fact]
    public async Task SubscriptionsInvoicesReportListsTheMonthsInvoicesOfOrganizationsOnlyWhenAsked()
    {
        var company = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Company", Identifier = "11222333000181", CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        // The two subscriptions differ in Identifier and OwnerId. The OrganizationOnly filter is
        // expected to keep only the first.
        var personal = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Ana's", OwnerId = ana.Id, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        await addAsync(new Invoice { SubscriptionId = company.Id, Year = 2026, Month = 11, Status = InvoiceStatus.Pending, Value = 12.5m });
        await addAsync(new Invoice { SubscriptionId = personal.Id, Year = 2026, Month = 11, Status = InvoiceStatus.Pending });
        // The same company's invoice for the previous month falls outside the month asked for.
        await addAsync(new Invoice { SubscriptionId = company.Id, Year = 2026, Month = 10, Status = InvoiceStatus.Pending });

        // Month comes before year in the argument order.
        await runAsync<ISubscriptionsInvoicesReportJob>(j => j.RunAsync(ana.Id, 11, 2026, OrganizationsInvoicesReportTypes.OrganizationOnly, ReportFileTypes.Excel, JobCancellationToken.Null));

        using var excel = new ExcelPackage(new MemoryStream(await reportAsync()));
        var sheet = excel.Workbook.Worksheets.First();
        // Two rows are a header plus one data row: the personal subscription's invoice and the
        // other month's invoice are both left out.
        Assert.Equal(2, sheet.Dimension.Rows);
        // Column 1 holds the name, column 3 the month as month/year text, and column 5 the numeric
        // Value. Value is read as double, which holds 12.5 exactly.
        Assert.Equal(("Company", "11/2026", 12.5), (sheet.Cells[2, 1].Text, sheet.Cells[2, 3].Text, sheet.Cells[2, 5].GetValue<double>()));
    }

    [Fact]
    public async Task TermsOfUseReportListsTheAcceptancesOfTheVersionAsked()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia" });
        var first = await addAsync(new TermsOfUseVersion { StorageId = "v1", CreationDate = DateTimeOffset.UtcNow });
        var second = await addAsync(new TermsOfUseVersion { StorageId = "v2", CreationDate = DateTimeOffset.UtcNow });
        // The ana fixture user accepted the first version and the new user accepted the second.
        // Asking for the first version must list only the former.
        await addAsync(new SignedTermsOfUse { Id = Guid.NewGuid(), StorageId = "a", UserId = ana.Id, TermsOfUseVersionId = first.Id, CreationDate = DateTimeOffset.UtcNow });
        await addAsync(new SignedTermsOfUse { Id = Guid.NewGuid(), StorageId = "b", UserId = bia.Id, TermsOfUseVersionId = second.Id, CreationDate = DateTimeOffset.UtcNow });

        await runAsync<ITermsOfUseReportJob>(j => j.RunAsync(ana.Id, ReportFileTypes.Csv, first.Id, JobCancellationToken.Null));

        var csv = await csvReportAsync();
        Assert.Contains("ana@example.com", csv);
        Assert.DoesNotContain("Bia", csv);
    }

    private async Task<string> argumentsAsync(object arguments)
    {
        using var scope = host.Services.CreateScope();
        // Passing null as the storage id makes UpdateAsync write a new JSON blob in
        // JobArgumentsJson. The returned id is what a batch row stores in ArgumentsStorageId.
        return await scope.ServiceProvider.GetRequiredService<JsonService>().UpdateAsync(BlobStorageFolders.JobArgumentsJson, null, arguments);
    }

    /// <summary>
    /// A restoration batch with the given status over the ids, restoring canceled or expired
    /// documents and clearing their deadlines. TotalDocumentsCount equals the number of ids.
    /// </summary>
    private async Task<RestorationBatch> restorationBatchAsync(DocumentBatchStatus status, params Guid[] ids) => await addAsync(new RestorationBatch
    {
        Id = Guid.NewGuid(), AgentId = ana.Id, TotalDocumentsCount = ids.Length, Status = status,
        ArgumentsStorageId = await argumentsAsync(new RestorationBatchArguments { Type = DocumentRestorationTypes.CanceledOrExpired, DocumentIds = [.. ids], RemoveExpirationDate = true }),
    });

    /// <summary>
    /// An Expired document whose deadline passed a day ago. The signature tests turn it into an
    /// in-progress document.
    /// </summary>
    private Document expiredDocument() => new()
    {
        Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
        ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.Expired, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
        CreatedById = ana.Id, SubscriptionId = org.Id, ExpirationDate = DateTimeOffset.UtcNow.AddDays(-1),
    };

    [Fact]
    public async Task RestorationBatchRestoresOneRoundPerRunThenFinishesWithEveryResult()
    {
        var first = await addAsync(expiredDocument());
        var second = await addAsync(expiredDocument());
        var batch = await restorationBatchAsync(DocumentBatchStatus.Processing, first.Id, second.Id);

        // A round of one document, then the job is queued again for the next.
        await runAsync<IRestorationBatchJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));
        var afterFirst = await readAsync(db => db.RestorationBatches.SingleAsync(b => b.Id == batch.Id));
        // With NumberDocumentsPerSignatureRound set to one in Settings, a run handles one
        // document. CompletedCount is 1 and the batch stays Processing.
        Assert.Equal((DocumentBatchStatus.Processing, 1), (afterFirst.Status, afterFirst.CompletedCount));
        // The job re-enqueues itself on the default queue, by interface type, with the batch id as
        // its first argument. The test runs that next round by hand, since no server picks it up.
        Assert.Contains(JobStorage.Current.GetMonitoringApi().EnqueuedJobs("default", 0, 100), j => j.Value.Job.Type == typeof(IRestorationBatchJob) && (Guid)j.Value.Job.Args[0] == batch.Id);
        await runAsync<IRestorationBatchJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));

        var stored = await readAsync(db => db.RestorationBatches.SingleAsync(b => b.Id == batch.Id));
        // The second round handles the last document and marks the batch FinishedSuccessfully,
        // with both documents counted.
        Assert.Equal((DocumentBatchStatus.FinishedSuccessfully, 2), (stored.Status, stored.CompletedCount));
        using var scope = host.Services.CreateScope();
        // Per-document results are read through DocumentBatchService, apart from the batch row.
        var results = await scope.ServiceProvider.GetRequiredService<DocumentBatchService>().GetRestorationBatchResultsAsync(stored);
        // Both sides are sorted, so the check does not depend on the order in which rounds record
        // their results.
        Assert.Equal(new[] { first.Id, second.Id }.Order(), results.Results.Where(r => r.Success).Select(r => r.DocumentId).Order());
        Assert.DoesNotContain(await readAsync(db => db.Documents.Where(d => d.Id == first.Id || d.Id == second.Id).ToListAsync()), d => d.Status == DocumentStatus.Expired);
    }

    [Fact]
    public async Task RestorationBatchWhoseCancelWasRequestedEndsCanceledRestoringNothing()
    {
        var document = await addAsync(expiredDocument());
        var batch = await restorationBatchAsync(DocumentBatchStatus.CancelRequested, document.Id);

        // The batch is already CancelRequested when the run starts. It ends Canceled before any
        // document is touched, so the document keeps its Expired status.
        await runAsync<IRestorationBatchJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));

        Assert.Equal(DocumentBatchStatus.Canceled, await readAsync(db => db.RestorationBatches.Where(b => b.Id == batch.Id).Select(b => b.Status).SingleAsync()));
        Assert.Equal(DocumentStatus.Expired, await readAsync(db => db.Documents.Where(d => d.Id == document.Id).Select(d => d.Status).SingleAsync()));
    }

    [Fact]
    public async Task BatchJobsRunAgainOnACanceledBatchOrOneWhoseCancelWasRequestedHandleNoDocument()
    {
        var document = await addAsync(expiredDocument());
        var canceled = await restorationBatchAsync(DocumentBatchStatus.Canceled, document.Id);
        var signed = expiredDocument();
        signed.Status = DocumentStatus.InProgress;
        signed.ExpirationDate = null;
        // Entities.Signer is written out in full: inside namespace Signer.Tests, a bare Signer
        // would resolve to the Signer namespace.
        var action = new Melsano.Signer.Site.Entities.Signer { Id = Guid.NewGuid(), UserId = ana.Id, Step = 1, Status = ActionStatus.Pending, RequiredAuthenticationToSignElectronically = [AuthenticationTypes.SmsToken] };
        signed.FlowActions.Add(action);
        await addAsync(signed);
        // A signature batch whose cancel was requested, pointing at the pending action above.
        var canceling = await addAsync(new ElectronicSignatureBatch
        {
            Id = Guid.NewGuid(), AgentId = ana.Id, TotalDocumentsCount = 1, Status = DocumentBatchStatus.CancelRequested,
            ArgumentsStorageId = await argumentsAsync(new ElectronicSignatureBatchArguments { Documents = [new ElectronicSignatureBatchDocument { DocumentId = signed.Id, FlowActionId = action.Id }] }),
        });

        await runAsync<IRestorationBatchJob>(j => j.RunAsync(canceled.Id, JobCancellationToken.Null));
        await runAsync<IBatchElectronicSignatureJob>(j => j.RunAsync(canceling.Id, JobCancellationToken.Null));

        Assert.Equal(DocumentBatchStatus.Canceled, await readAsync(db => db.RestorationBatches.Where(b => b.Id == canceled.Id).Select(b => b.Status).SingleAsync()));
        Assert.Equal(DocumentStatus.Expired, await readAsync(db => db.Documents.Where(d => d.Id == document.Id).Select(d => d.Status).SingleAsync()));
        var stored = await readAsync(db => db.ElectronicSignatureBatches.SingleAsync(b => b.Id == canceling.Id));
        // A null ResultStorageId shows that the canceled signature batch wrote no results blob.
        Assert.Equal((DocumentBatchStatus.Canceled, null), (stored.Status, stored.ResultStorageId));
    }

    [Fact]
    public async Task ElectronicSignatureBatchSignsUpToThePkiSdkLicenceAndRecordsTheRefusal()
    {
        var document = expiredDocument();
        document.Status = DocumentStatus.InProgress;
        document.ExpirationDate = null;
        document.SignatureType = SignatureTypes.ElectronicSignature;
        // The action requires an SMS token. The evidences below carry the authenticated phone
        // number it is checked against.
        var action = new Melsano.Signer.Site.Entities.Signer { Id = Guid.NewGuid(), UserId = ana.Id, Step = 1, Status = ActionStatus.Pending, Phone = "+55 11 99999-0000", RequiredAuthenticationToSignElectronically = [AuthenticationTypes.SmsToken] };
        document.FlowActions.Add(action);
        await addAsync(document);
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Documents, document.FileStorageId, pdf());
        var batch = await addAsync(new ElectronicSignatureBatch
        {
            Id = Guid.NewGuid(), AgentId = ana.Id, TotalDocumentsCount = 1, Status = DocumentBatchStatus.Running,
            ArgumentsStorageId = await argumentsAsync(new ElectronicSignatureBatchArguments
            {
                Documents = [new ElectronicSignatureBatchDocument { DocumentId = document.Id, FlowActionId = action.Id }], Evidences = new SignatureEvidencesModel { AuthenticatedPhoneNumber = "+5511999990000" },
            }),
        });

        await runAsync<IBatchElectronicSignatureJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));

        var stored = await readAsync(db => db.ElectronicSignatureBatches.SingleAsync(b => b.Id == batch.Id));
        // Completed with a CompletedCount of 0: the batch finishes even though its one document
        // was refused.
        Assert.Equal((DocumentBatchStatus.Completed, 0), (stored.Status, stored.CompletedCount));
        using var reader = host.Services.CreateScope();
        var refused = Assert.Single((await reader.ServiceProvider.GetRequiredService<DocumentBatchService>().GetElectronicSignatureBatchResultsAsync(stored)).Results);
        Assert.False(refused.Success);
        // The error must mention a licence. Matching the stem licen case-insensitively accepts
        // either spelling.
        Assert.Contains("licen", refused.Error, StringComparison.OrdinalIgnoreCase);
        // The flow action stays Pending, so a refused document is not marked signed.
        Assert.Equal(ActionStatus.Pending, await readAsync(db => db.FlowActions.Where(f => f.Id == action.Id).Select(f => f.Status).SingleAsync()));
    }
}
