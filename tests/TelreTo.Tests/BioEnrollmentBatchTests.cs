using System.IO.Compression;
using Hangfire;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Jobs;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Enrollment batches: a ZIP of face images is taken by the controller (stored encrypted), and the
/// batch job loads one entry per file and processes every entry, each one enrolled or concluded
/// with its failure, then completes the batch.
/// </summary>
public class BioEnrollmentBatchTests : TelreToHostTests
{
    // subjects are identified by CPF, taken from the file names
    protected override string[] Settings => ["--Bio:DefaultAllowedSubjectIdentifierFormats:0=Cpf"];

    [Fact]
    public async Task Batch_job_loads_the_zip_entries_processes_each_and_completes()
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var name in new[] { "faces/52998224725.jpg", "faces/111.444.777-35.png", "faces/12345678909.txt", "faces/notes.jpg" })
            {
                await using var entry = archive.CreateEntry(name).Open();
                await entry.WriteAsync(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            }
        }

        Guid batchId;
        using (var scope = host.Services.CreateScope())
        {
            var response = await controller<BioEnrollmentBatchesController>(scope).Create(new CreateBioEnrollmentBatchRequest
            {
                File = new FileReferenceModel { Content = zip.ToArray(), Name = "faces.zip", MimeType = "application/zip" },
            });
            batchId = response.BatchId;
        }
        using (var scope = host.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<BioEnrollmentBatchJob>().RunAsync(batchId, JobCancellationToken.Null);
        }

        var batch = await dbAsync(db => db.BioEnrollmentBatches.SingleAsync(b => b.Id == batchId));
        Assert.Equal(BioEnrollmentBatchStates.Completed, batch.State);
        Assert.Equal(zip.Length, batch.FileLength);
        var entries = await dbAsync(db => db.BioEnrollmentBatchEntries.Include(e => e.Failure).Where(e => e.BatchId == batchId).ToListAsync());
        Assert.Equal(4, entries.Count);
        Assert.All(entries, e => Assert.NotNull(e.DateProcessed));
        // the subject identifier comes from the file name; a file that is no image, or whose name
        // gives no identifier, is concluded with its failure at load
        Assert.Equal(BioEnrollmentBatchEntryFailures.UnsupportedContentType, entries.Single(e => e.Path == "faces/12345678909.txt").Failure!.Failure);
        Assert.Equal(BioEnrollmentBatchEntryFailures.SubjectIdentifierExtractionFailed, entries.Single(e => e.Path == "faces/notes.jpg").Failure!.Failure);
        var images = entries.Where(e => e.Path is "faces/52998224725.jpg" or "faces/111.444.777-35.png").OrderBy(e => e.Path).ToList();
        Assert.Equal(["11144477735", "52998224725"], images.Select(e => e.SubjectIdentifier));
        // no FaceTec server here: each image reaches the enrollment step, which ends with a failure
        Assert.All(images, e => Assert.NotNull(e.Failure));

        // the CSV report: asked for through the controller, written by its job, downloaded with a row per entry
        using (var scope = host.Services.CreateScope())
        {
            await controller<BioEnrollmentBatchesController>(scope).GenerateCsv(batchId);
            await ActivatorUtilities.CreateInstance<BioEnrollmentBatchCsvJob>(scope.ServiceProvider).RunAsync(batchId, JobCancellationToken.Null);
        }
        using (var scope = host.Services.CreateScope())
        {
            var file = Assert.IsType<FileStreamResult>(await controller<BioEnrollmentBatchesController>(scope).GetCsv(batchId));
            var rows = (await new StreamReader(file.FileStream).ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(5, rows.Length);
            Assert.Single(rows, r => r.StartsWith("faces/52998224725.jpg") && r.Contains("52998224725"));
        }
    }
}
